/*
 * Spins this object about its up axis in response to horizontal mouse drags inside a screen-space
 * rect, treating the rect as the face of a cylinder. While the button is held, the angle follows
 * the pointer. On release, the last drag speed becomes a coast that eases out over a time
 * proportional to that speed. Rotation is always applied on top of the rotation captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class Gyroscope : MonoBehaviour 
{
	/// <summary>
	/// The angular speed that corresponds to one second of coasting.
	/// </summary>
	private static readonly float BENCHMARK_ANGULAR_VELOCITY = 360f;
	private static readonly AnimationCurve COAST_AWAY_CURVE = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1.75f), new Keyframe(1f, 1f, 0f, 0f));
	private static readonly AnimationCurve COAST_HOME_CURVE = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

	private static readonly float MAX_COAST_DURATION = 1.5f;

	public RectTransform m_DraggableArea = null;


	private Quaternion m_OriginRotation = Quaternion.identity;

	private float m_PreviousTouchXPosition = 0f;

	private float m_Angle = 0f;
	private float m_SourceAngle = 0f;
	private float m_DestinationAngle = 0f;
	private float m_CoastDuration = 0f;
	private float m_Timer = 0f;

	private bool m_Dragging = false;
	private bool m_CoastingAway = false;
	private bool m_CoastingHome = false;


	#region Private Functions

	void Start()
	{
		m_OriginRotation = transform.rotation;
	}

	void Update()
	{
		if(m_DraggableArea == null)
		{
			return;
		}


		Rect area = Util.ScreenRectForRectTransform(m_DraggableArea);

		//Release the trackpad
		if(Input.GetMouseButtonUp(0) && m_Dragging)
		{
			m_Timer = 0f;
			m_Dragging = false;

			float speed = UpdateDrag();
			// Speed is capped at 540 degrees per second, so a coast lasts at most 1.5 s: a 720
			// deg/s release caps to 540, coasts for 1.5 s and travels 810 degrees.
			speed = Mathf.Sign(speed) * Mathf.Min(Mathf.Abs(speed), BENCHMARK_ANGULAR_VELOCITY * MAX_COAST_DURATION);

			m_CoastingAway = true;
			m_CoastingHome = false;
			m_CoastDuration = Mathf.Abs(speed / BENCHMARK_ANGULAR_VELOCITY);

			m_SourceAngle = m_Angle;
			m_DestinationAngle = m_Angle + (speed * m_CoastDuration);
		}
		//Put finger on trackpad
		else if(Input.GetMouseButtonDown(0) && area.Contains(Input.mousePosition))
		{
			m_Dragging = true;

			m_CoastingAway = false;
			m_CoastingHome = false;

			m_PreviousTouchXPosition = Input.mousePosition.x;
		}
		//Still dragging
		else if(Input.GetMouseButton(0) && m_Dragging)
		{
			UpdateDrag();
			m_PreviousTouchXPosition = Input.mousePosition.x;
		}
		//Spinning under its own momentum
		else if(m_CoastingAway)
		{
			UpdateCoastAway();
		}
		//Leaving 180 degrees back to the origin position.
		else if (m_CoastingHome)
		{
			UpdateCoastHome();
		}

		WrapAngle();

		transform.rotation = m_OriginRotation * Quaternion.AngleAxis(m_Angle % 360, Vector3.up);
	}

	private void WrapAngle()
	{
		m_Angle = Util.Mod(m_Angle, Mathf.Sign(m_Angle) * 360);
	}

	/// <summary>
	/// Maps each pointer x, measured from the rect center, onto a circle whose radius is half the
	/// rect width, as the unit vector (x, sqrt(r²−x²)); the angle between the last and current
	/// vectors is the turn. With r = 100, x moving from 0 to 100 turns 90 degrees. Travel beyond
	/// the edge adds 180 degrees per radius, so 100 to 150 adds 90. Moving left turns positive, and
	/// the result is in degrees per second.
	/// </summary>
	private float UpdateDrag()
	{
		Rect area = Util.ScreenRectForRectTransform(m_DraggableArea);

		float xAxis =  Input.mousePosition.x - area.center.x;
		float lastXAxis = m_PreviousTouchXPosition - area.center.x;

		float d = area.width;
		float r = d/2f;

		float angleChange = 0f;

		//The X axis are obstructing the spin
		if(Mathf.Abs(lastXAxis) > r || Mathf.Abs(xAxis) > r)
		{
			float minX = Mathf.Max(Mathf.Abs(lastXAxis), r);
			float maxX = Mathf.Max(Mathf.Abs(xAxis), r);
			
			float xDiff = Mathf.Abs(maxX - minX);
			float percentOfCircle = xDiff/r;
			
			float angleToAdd = percentOfCircle * 180f;
			angleChange += angleToAdd;
		}

		//Rotate by a rectilinear distance
		Vector2 last = new Vector2(lastXAxis, 0);
		last.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(r, 2f) - Mathf.Pow(last.x, 2f), 0));
		last.Normalize();

		Vector2 cur = new Vector2(xAxis, 0);
		cur.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(r, 2f) - Mathf.Pow(cur.x, 2f), 0));
		cur.Normalize();

		float dot = Vector2.Dot(last, cur);

		if(Mathf.Abs(dot) < 1)
		{
			angleChange += Mathf.Acos(dot) * Mathf.Rad2Deg;
		}


		float sign = Mathf.Sign(lastXAxis - xAxis);

		angleChange *= sign;

		m_Angle = m_Angle + angleChange;

		float angularVelocity = angleChange / Time.deltaTime;

		return angularVelocity;
	}

	/// <summary>
	/// Eases from the release angle toward the destination along COAST_AWAY_CURVE; a near-zero
	/// duration jumps straight to the destination, and the coast ends once the timer passes the
	/// duration.
	/// </summary>
	private void UpdateCoastAway()
	{
		m_Timer += Time.deltaTime;

		if(m_CoastDuration > Util.EPSILON)
		{
			m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_AWAY_CURVE.Evaluate(Mathf.Clamp01(m_Timer/m_CoastDuration)));
		}
		else
		{
			m_Angle = m_DestinationAngle;
		}

		if(m_Timer > m_CoastDuration)
		{
			m_Timer = 0;
			m_CoastingAway = false;
		}
	}

	private void UpdateCoastHome()
	{
		m_Timer += Time.deltaTime;

		m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_HOME_CURVE.Evaluate(Mathf.Clamp01(m_Timer/m_CoastDuration)));

		if(m_Timer > m_CoastDuration)
		{
			m_Timer = 0;
			m_CoastingAway = false;
			m_CoastingHome = false;
		}
	}

	#endregion
}

/*
 * Fades the color of one material slot on a renderer over time, run by the nearest FadeBehaviour
 * on the renderer or its parents. A FadeTarget names the renderer and slot, and captures the
 * material's starting state the first time a fade begins on it. FadeDetails holds a delay, two
 * stage durations, an intermediate and an end color, and a completion event. StartFade keeps a
 * FadeInstance per target, replacing one already running for an equal target according to
 * priority. LateUpdate advances every instance each frame, then removes finished ones and raises
 * their onComplete events.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class FadeBehaviour : MonoBehaviour 
{
	public static readonly string DEFAULT_FADE_SHADER = "Custom/TransparentPhysicalShader";

	#region Static Functionality
	/// <summary>
	/// Searches only the nearest FadeBehaviour above the renderer; a null renderer or no such
	/// component gives false.
	/// </summary>
	public static bool IsFading(Renderer renderer, int materialIndex)
	{
		if(renderer == null)
		{
			return false;
		}

		FadeBehaviour beh = renderer.gameObject.GetComponentInParent<FadeBehaviour>();

		if(beh == null)
		{
			return false;
		}

		for(int i=0; i < beh.m_CurrentFades.Count; i++)
		{
			if(beh.m_CurrentFades[i].GetTarget().Matches(renderer, materialIndex))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Removes the first fade matching this renderer and slot and only then raises its onComplete;
	/// the loop breaks right after removal, so it never keeps iterating a list that just shrank.
	/// </summary>
	public static void EndFade(Renderer renderer, int materialIndex)
	{
		FadeBehaviour beh = renderer.gameObject.GetComponentInParent<FadeBehaviour>();

		if(beh == null)
		{
			return;
		}

		for(int i=0; i < beh.m_CurrentFades.Count; i++)
		{
			FadeInstance fade = beh.m_CurrentFades[i];

			if(fade.GetTarget().Matches(renderer, materialIndex))
			{
				beh.m_CurrentFades.Remove(fade);
				fade.Trigger_onComplete();
				break;
			}
		}
	}

	#endregion


	#region Nested Classes

	/// <summary>
	/// One material slot on a renderer plus the shader used while it is partly transparent; it
	/// caches the FadeBehaviour found above the renderer and the material captured before its first
	/// fade.
	/// </summary>
	[System.Serializable]
	public class FadeTarget
	{
		[SerializeField] Renderer m_Renderer;
		[SerializeField] int m_MaterialIndex = 0;
		[SerializeField] string m_FadeShader = DEFAULT_FADE_SHADER;

		Material m_OriginalMaterial = null;
		FadeBehaviour m_FadeBehaviour = null;

		public FadeTarget(Renderer renderer, int materialIndex, string shader)
		{
			m_Renderer = renderer;
			m_MaterialIndex = materialIndex;
			m_FadeShader = shader;
		}


		#region Public Functions

		public bool IsFading()
		{
			return FadeBehaviour.IsFading(m_Renderer, m_MaterialIndex);
		}

		/// <summary>
		/// The lookup runs once and is cached; a null renderer returns null and caches nothing.
		/// </summary>
		public FadeBehaviour GetFadeBehaviour()
		{
			if(m_Renderer == null)
			{
				return null;
			}

			if(m_FadeBehaviour == null)
			{
				m_FadeBehaviour = m_Renderer.gameObject.GetComponentInParent<FadeBehaviour>();
			}
			return m_FadeBehaviour;
		}

		/// <summary>
		/// Hands the fade to the owning FadeBehaviour, logging an error with the renderer's scene
		/// path when none is found above it.
		/// </summary>
		public void StartFade(FadeDetails details, bool highPriority, bool oneStageFade = false)
		{
			if(m_Renderer == null || this == null || details == null)
			{
				return;
			}

			FadeBehaviour fadeBehaviour = GetFadeBehaviour();

			if(fadeBehaviour == null)
			{
				Debug.LogError("FadeBehaviour.FadeTarget.StartFade: Renderer " + Core.DebugUtil.GetScenePath(m_Renderer.gameObject) + " does not have a fade behaviour.", m_Renderer.gameObject);
				return;
			}

			fadeBehaviour.StartFade(this, details, highPriority, oneStageFade);
		}

		public void EndFade()
		{
			FadeBehaviour.EndFade(m_Renderer, m_MaterialIndex);
		}

		/// <summary>
		/// Builds details running from this fade's intermediate color back to the captured original
		/// color, keeping the delay and both durations; returns null until Setup has captured an
		/// original.
		/// </summary>
		public FadeDetails InstantiateReverseFade(FadeDetails details)
		{
			if(GetOriginalMaterial() == null)
			{
				return null;
			}

			return new FadeDetails(details.GetIntermediateColor(), m_OriginalMaterial.color, details.GetDelay(), details.GetDuration1(), details.GetDuration2());
		}

		//Do not call these functions
		public void Setup()
		{
			// A missing slot or an already captured original makes this a no-op, so later fades
			// never overwrite the first captured color.
			if(GetMaterial() == null || GetOriginalMaterial() != null)
			{
				return;
			}

			m_OriginalMaterial = new Material(m_Renderer.materials[m_MaterialIndex]);

			Material mat = new Material(m_Renderer.materials[m_MaterialIndex]);
			m_Renderer.materials[m_MaterialIndex] = mat;
		}

		/// <summary>
		/// Reuses the original captured by an earlier target on the same slot, so replacing a
		/// running fade does not record a half-faded color as the original; if the earlier one
		/// captured nothing, captures afresh.
		/// </summary>
		public void CopySetup(FadeTarget target)
		{
			if(target.GetOriginalMaterial() == null)
			{
				Setup();
				return;
			}

			m_OriginalMaterial = target.m_OriginalMaterial;
		}

		/// <summary>
		/// An alpha more than EPSILON below the original alpha selects the fade shader and sets
		/// _Transparency to 1; otherwise the original shader returns. With an original alpha of 1,
		/// a target of 0.5 selects the fade shader and a target of 1 restores the original. An
		/// empty shader name leaves the shader as it is.
		/// </summary>
		public void ApplyShader(float alpha)
		{
			if(GetMaterial() == null)
			{
				return;
			}

			if(alpha < (m_OriginalMaterial.color.a - Core.Util.EPSILON))
			{
				if(string.IsNullOrEmpty(m_FadeShader) == false)
				{
					Shader shader = Shader.Find(m_FadeShader);
					m_Renderer.materials[m_MaterialIndex].shader = shader;
					m_Renderer.materials[m_MaterialIndex].SetFloat("_Transparency", 1f);
				}
			}
			else if (GetOriginalMaterial () != null)
			{
				Shader shader = m_OriginalMaterial.shader;
				m_Renderer.materials[m_MaterialIndex].shader = shader;
			}
		}

		#endregion

		public Material GetMaterial()
		{
			// An index past the end of the material array returns null instead of throwing;
			// callers use this as their check for a bad slot.
			if(m_Renderer == null || m_MaterialIndex >= m_Renderer.materials.Length)
			{
				return null;
			}

			return m_Renderer.materials[m_MaterialIndex];
		}

		public Material GetOriginalMaterial()
		{
			return m_OriginalMaterial;
		}

		/// <summary>
		/// Compares instance ID and slot, so targets built separately for the same renderer and
		/// slot match.
		/// </summary>
		public bool Matches(Renderer renderer, int materialIndex)
		{
			return m_Renderer.GetInstanceID() == renderer.GetInstanceID() && m_MaterialIndex == materialIndex;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			FadeTarget t = (FadeTarget)obj;
			if (t == null || t.GetMaterial() == null || GetMaterial() == null)
				return false;

			return m_Renderer.GetInstanceID() == t.m_Renderer.GetInstanceID() && m_MaterialIndex == t.m_MaterialIndex;
		}
	}

	/// <summary>
	/// One fade's settings: a wait, a first stage toward the intermediate color, a second toward
	/// the end color, and an event raised when the fade finishes or is replaced.
	/// </summary>
	[System.Serializable]
	public class FadeDetails
	{
		[SerializeField] float m_Delay = 0f;
		[SerializeField] float m_Stage1Duration;
		[SerializeField] float m_Stage2Duration;

		[SerializeField] Color m_IntermediateColor = Color.black;
		[SerializeField] Color m_EndColor = Color.black;

		public UnityEvent onComplete = new UnityEvent();


		#region Public Functions

		public FadeDetails(Color mid, Color end, float delay, float duration1, float duration2)
		{
			m_IntermediateColor = mid;
			m_EndColor = end;

			m_Delay = delay;

			m_Stage1Duration = duration1;
			m_Stage2Duration = duration2;
		}

		/// <summary>
		/// Copies only the colors from details; onComplete listeners are not copied, so the new
		/// object starts with an empty event.
		/// </summary>
		public FadeDetails(FadeDetails details, float delay, float duration1, float duration2)
		{
			m_IntermediateColor = details.m_IntermediateColor;
			m_EndColor = details.m_EndColor;
			
			m_Delay = delay;
			
			m_Stage1Duration = duration1;
			m_Stage2Duration = duration2;
		}

		/// <summary>
		/// Takes timing from details; its listeners are likewise not copied.
		/// </summary>
		public FadeDetails(Color mid, Color end, FadeDetails details)
		{
			m_IntermediateColor = mid;
			m_EndColor = end;

			m_Delay = details.m_Delay;
			
			m_Stage1Duration = details.m_Stage1Duration;
			m_Stage2Duration = details.m_Stage2Duration;
		}

		#endregion

		public Color GetIntermediateColor()
		{
			return m_IntermediateColor;
		}

		public Color GetEndColor()
		{
			return m_EndColor;
		}

		public float GetDelay()
		{
			return m_Delay;
		}

		public float GetDuration1()
		{
			return m_Stage1Duration;
		}

		public float GetDuration2()
		{
			return m_Stage2Duration;
		}
	}

	/// <summary>
	/// Live state of one fade on one target; the start color is the material color at construction,
	/// and LateUpdate drives it until IsFinished.
	/// </summary>
	class FadeInstance
	{
		/// <summary>
		/// An exponent of 1 keeps the easing linear.
		/// </summary>
		private static readonly float CURVE_EXPONENT = 1f;

		private FadeTarget m_Target;
		private FadeDetails m_Details;

		private Color m_StartColor = Color.black;
		private float m_Timer;

		private bool m_HighPriorityFade;
		private bool m_OneStageFade;

		private bool m_Stage1Complete;


		public FadeInstance(FadeTarget target, FadeDetails deets, bool highPriority, bool oneStageFade)
		{
			if(target == null && target.GetMaterial() == null)
			{
				return;
			}

			m_StartColor = target.GetMaterial().color;

			m_Target = target;
			m_Details = deets;

			m_HighPriorityFade = highPriority;
			m_OneStageFade = oneStageFade;

		}

		public FadeTarget GetTarget()
		{
			return m_Target;
		}

		public bool IsHighPriority()
		{
			return m_HighPriorityFade;
		}

		/// <summary>
		/// With delay 0.5 and durations 1 and 2, a two-stage fade finishes at 3.5 s and a one-stage
		/// fade at 2.5 s.
		/// </summary>
		public bool IsFinished()
		{
			if(m_OneStageFade)
			{
				return m_Timer >= m_Details.GetDelay() + m_Details.GetDuration2();
			}
			else
			{
				return m_Timer >= m_Details.GetDelay() + m_Details.GetDuration1() + m_Details.GetDuration2();
			}
		}

		public void Update(float deltaTime)
		{
			m_Timer += Time.deltaTime;


			if(m_Target == null || m_Target.GetMaterial() == null)
			{
				return;
			}

			if(m_OneStageFade)
			{
				OneStageUpdate(deltaTime);
			}
			else
			{
				TwoStageUpdate(deltaTime);
			}
		}

		/// <summary>
		/// Goes straight from the start color to the end color over the second duration once the
		/// delay has passed; after that, the end color and shader are applied a single time,
		/// guarded by m_Stage1Complete.
		/// </summary>
		private void OneStageUpdate(float deltaTime)
		{
			float time = m_Timer;
			// A zero delay yields infinity or NaN here, neither of which is below 1, so the fade
			// begins at once.
			float pct = time / m_Details.GetDelay();

			if(pct < 1f)
			{
				return;
			}

			time -= m_Details.GetDelay();
			
			pct = time / m_Details.GetDuration2();

			if(pct < 1f)
			{
				pct = Mathf.Pow(Mathf.Clamp01(pct), CURVE_EXPONENT);
				
				m_Target.GetMaterial().color = Color.Lerp(m_StartColor, m_Details.GetEndColor(), pct);
			}
			else
			{
				if(m_Stage1Complete == false)
				{
					m_Target.GetMaterial().color = m_Details.GetEndColor();
					m_Target.ApplyShader(m_Details.GetEndColor().a);
					m_Stage1Complete = true;
				}
			}
		}

		/// <summary>
		/// The shader check runs before the early returns, so it fires on the first frame the timer
		/// passes delay plus the first duration, even though the color is still heading toward the
		/// end color.
		/// </summary>
		private void TwoStageUpdate(float deltaTime)
		{
			//Check for shader update
			if(m_Timer >= m_Details.GetDelay() + m_Details.GetDuration1())
			{
				if(m_Stage1Complete == false)
				{
					m_Target.ApplyShader(m_Details.GetEndColor().a);
					m_Stage1Complete = true;
				}
			}


			float time = m_Timer;
			float pct = time / m_Details.GetDelay();
				
			if(pct < 1f)
			{
				return;
			}
			
			time -= m_Details.GetDelay();
				
			pct = time / m_Details.GetDuration1();

			if(pct < 1f)
			{
				pct = Mathf.Pow(Mathf.Clamp01(pct), CURVE_EXPONENT);
				
				m_Target.GetMaterial().color = Color.Lerp(m_StartColor, m_Details.GetIntermediateColor(), pct);
				return;
			}
			
			
			time -= m_Details.GetDuration1();
			
			pct = time / m_Details.GetDuration2();
			
			if(pct < 1f)
			{
				pct = Mathf.Pow(Mathf.Clamp01(pct), CURVE_EXPONENT);
				
				m_Target.GetMaterial().color = Color.Lerp(m_Details.GetIntermediateColor(), m_Details.GetEndColor(), pct);
				return;
			}

			// Past both stages the end color is set every frame until LateUpdate removes the
			// instance.
			m_Target.GetMaterial().color = m_Details.GetEndColor();
		}

		public void Trigger_onComplete()
		{
			m_Details.onComplete.Invoke();
		}
	}

	#endregion

	/// <summary>
	/// Editable defaults: black intermediate and end colors, no delay, one second per stage.
	/// </summary>
	public FadeDetails m_DefaultFade = new FadeDetails(Color.black, Color.black, 0, 1, 1);

	/// <summary>
	/// StartFade replaces a running fade for an equal target instead of adding a second one.
	/// </summary>
	private List<FadeInstance> m_CurrentFades = new List<FadeInstance>(10);

	/// <summary>
	/// A running high-priority fade keeps its slot against a low-priority request, which is then
	/// dropped. A high-priority request, or any request over a low-priority fade, takes over: it
	/// inherits the old original material, and the old fade's onComplete fires after the swap. A
	/// target with no running fade captures its original through Setup.
	/// </summary>
	public void StartFade(FadeTarget target, FadeDetails details, bool highPriority, bool oneStageFade)
	{
		if(target == null || target.GetMaterial() == null || details == null)
		{
			return;
		}

		for(int i=0; i < m_CurrentFades.Count; i++)
		{
			FadeInstance fade = m_CurrentFades[i];

			if(target.Equals(fade.GetTarget()))
			{
				if(highPriority || fade.IsHighPriority() == false)
				{
					//Take the original material 
					target.CopySetup(fade.GetTarget());

					m_CurrentFades.Add(new FadeInstance(target, details, highPriority, oneStageFade));
					m_CurrentFades.Remove(fade);

					fade.Trigger_onComplete();
				}

				// Returns whether or not the swap happened, so an ignored request is never queued.
				return;
			}
		}


		target.Setup();
		m_CurrentFades.Add(new FadeInstance(target, details, highPriority, oneStageFade));
	}

	/// <summary>
	/// Finished fades are gathered first and removed in a second pass, so removal never shifts
	/// indices during the update loop, and onComplete handlers that start new fades change the list
	/// only after scanning.
	/// </summary>
	private void LateUpdate()
	{
		List<FadeInstance> finishes = new List<FadeInstance>();

		for(int i=0; i < m_CurrentFades.Count; i++)
		{
			m_CurrentFades[i].Update(Time.deltaTime);

			if(m_CurrentFades[i].IsFinished())
			{
				finishes.Add(m_CurrentFades[i]);
			}
		}

		for(int i=0; i < finishes.Count; i++)
		{
			m_CurrentFades.Remove(finishes[i]);
			finishes[i].Trigger_onComplete();
		}
	}
}

using UnityEngine;

namespace Core
{
	/// <summary>
	/// A position and rotation held apart from any Transform.
	/// </summary>
	public class SimpleTransform
	{
		public Vector3 mPosition;
		public Quaternion mRotation;

		public SimpleTransform(Vector3 position, Quaternion rotation)
		{
			mPosition = position;
			mRotation = rotation;
		}

		public SimpleTransform(Transform t) : this(t.position, t.rotation)
		{
		}

		public void SetTransform(Transform t)
		{
			t.position = mPosition;
			t.rotation = mRotation;
		}

		public Vector3 GetPosition()
		{
			return mPosition;
		}

		public Quaternion GetRotation()
		{
			return mRotation;
		}

		public void SetRotation(Quaternion rotation)
		{
			mRotation = rotation;
		}

		/// <summary>
		/// The transform t of the way from a to b (position lerped, rotation slerped).
		/// </summary>
		public static SimpleTransform Lerp(SimpleTransform a, SimpleTransform b, float t)
		{
			return new SimpleTransform(Vector3.Lerp(a.mPosition, b.mPosition, t), Quaternion.Slerp(a.mRotation, b.mRotation, t));
		}

		/// <summary>
		/// Mirrors across the upright plane through the ground-plane (x, z) line of the ray, as
		/// FudgedReflect3D does.
		/// </summary>
		public static SimpleTransform Reflect2D(SimpleTransform st, Ray2D line)
		{
			Vector3 point = Util.Vector2To3(line.origin, 0f);
			Vector3 normal = new Vector3(line.direction.y, 0f, -line.direction.x);
			return FudgedReflect3D(st, point, normal);
		}

		/// <summary>
		/// Mirrors across the plane through point with that normal; the rotation is rebuilt from the
		/// mirrored forward and up, since a true reflection is no rotation.
		/// </summary>
		public static SimpleTransform FudgedReflect3D(SimpleTransform st, Vector3 point, Vector3 normal)
		{
			Vector3 n = normal.normalized;
			Vector3 position = point + Vector3.Reflect(st.mPosition - point, n);
			Vector3 forward = Vector3.Reflect(st.mRotation * Vector3.forward, n);
			Vector3 up = Vector3.Reflect(st.mRotation * Vector3.up, n);
			return new SimpleTransform(position, Quaternion.LookRotation(forward, up));
		}
	}
}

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

/*
 * A serializable position-and-rotation pair that holds spine samples and formation placements
 * without a scene object. The direction properties rotate the unit axes by mRotation. Lerp blends
 * position linearly and rotation by slerp.
 */
using UnityEngine;

[System.Serializable]
public class LocalTransform
{
	public LocalTransform()
	{
	}

	/// <summary>
	/// Vector3 and Quaternion are structs, so the copy can be changed without affecting the source.
	/// </summary>
	public LocalTransform( LocalTransform transform )
	{
		mPosition = transform.mPosition;
		mRotation = transform.mRotation;
	}

	public LocalTransform( Transform transform )
	{
		mPosition = transform.position;
		mRotation = transform.rotation;
	}

	public LocalTransform( Vector3 position, Quaternion rotation )
	{
		mPosition = position;
		mRotation = rotation;
	}

	public Vector3 mForward
	{
		get
		{
			return ( mRotation * Vector3.forward ).normalized;
		}
	}

	public Vector3 mBackward
	{
		get
		{
			return -mForward;
		}
	}

	public Vector3 mRight
	{
		get
		{
			return ( mRotation * Vector3.right ).normalized;
		}
	}

	public Vector3 mLeft
	{
		get
		{
			return -mRight;
		}
	}

	public static LocalTransform Lerp( LocalTransform t0, LocalTransform t1, float alpha )
	{
		return new LocalTransform( Vector3.Lerp( t0.mPosition, t1.mPosition, alpha ),
		                           Quaternion.Slerp( t0.mRotation, t1.mRotation, alpha ) );
	}

	public Vector3 mPosition = Vector3.zero;
	public Quaternion mRotation = Quaternion.identity;
}

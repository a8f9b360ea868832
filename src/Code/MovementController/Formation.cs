/*
 * Describes a group arrangement as placements relative to a spine. x is the sideways offset, y is
 * height, and -z is how many spine entries back the placement sits, with the fraction
 * interpolating between two entries. GetWorldPosition and GetWorldRotation map a placement onto a
 * spine array. CalcualteSpineLength tells how many entries that array needs.
 */
using UnityEngine;

[System.Serializable]
public class Formation
{
	public int size
	{
		get
		{
			return mPlacements.Length;
		}
		set
		{
			// Resizing keeps existing placements up to the new length and fills added slots with
			// default transforms.
			LocalTransform[] newArray = mPlacements;
			mPlacements = new LocalTransform[value];

			/// make a copy of the old values.
			System.Array.Copy( newArray, mPlacements, Mathf.Min( newArray.Length, mPlacements.Length ) );

			/// initialize the new values.
			for ( int placeIndex = newArray.Length; placeIndex < mPlacements.Length; ++placeIndex )
			{
				mPlacements[placeIndex] = new LocalTransform();
			}
		}
	}

	/// <summary>
	/// Gets the placement.
	/// </summary>
	/// <returns>The placement.</returns>
	/// <param name="placementIndex">Placement index.</param>
	public LocalTransform GetPlacement( int placementIndex )
	{
		return mPlacements[placementIndex];
	}

	public void SetPlacement( int placementIndex, LocalTransform newPlacement )
	{
		// z is clamped to zero or below, so placements only sit behind the spine head; z = 1.5 is
		// stored as 0.
		newPlacement.mPosition.z = Mathf.Min( newPlacement.mPosition.z, 0f );
		mPlacements[placementIndex] = newPlacement;
	}

	/// <summary>
	/// Calculates the spine length.
	/// </summary>
	/// <returns>The spine length.</returns>
	public int CalcualteSpineLength()
	{
		int retVal = 0;
		for ( int placementIndex = 0; placementIndex < mPlacements.Length; ++placementIndex )
		{
			// Counts up until retVal passes the deepest -z. For example, z = -2.3 stops at 3, and
			// the final increment gives 4, so entries 2 and 3 both exist.
			for ( ; -mPlacements[placementIndex].mPosition.z >= retVal; ++retVal )
			{
			}
		}

		/// need 1 more than the max for all the interpolations we need to do.
		++retVal;
		return retVal;
	}

	/// <summary>
	/// Gets the index of the spine for a given placement index.
	/// </summary>
	/// <returns>The spine index.</returns>
	/// <param name="placementIndex">Placement index.</param>
	public int GetSpineIndex( int placementIndex )
	{
		if ( placementIndex >= mPlacements.Length )
		{
			return -1;
		}

		// The cast truncates, so z = -2.3 maps to spine entry 2.
		int retVal = (int)( -mPlacements[placementIndex].mPosition.z );
		return retVal;
	}

	public int GetPlacementCount()
	{
		return mPlacements.Length;
	}

	public Vector3 GetWorldPosition( LocalTransform[] mSpine, int placementIndex )
	{
		if ( placementIndex >= mPlacements.Length )
		{
			return Vector3.zero;
		}

		int spineIndex = this.GetSpineIndex( placementIndex );
		if ( spineIndex < 0 ||
             mSpine.Length <= ( spineIndex + 1 ) )
		{
			return Vector3.zero;
		}

		Vector3 rightPos0 = mSpine[spineIndex].mPosition + mSpine[spineIndex].mRight;
		Vector3 rightPos1 = mSpine[spineIndex + 1].mPosition + mSpine[spineIndex + 1].mRight;
		Vector3 leftPos0 = mSpine[spineIndex].mPosition + mSpine[spineIndex].mLeft;
		Vector3 leftPos1 = mSpine[spineIndex + 1].mPosition + mSpine[spineIndex + 1].mLeft;

		float xPos = mPlacements[placementIndex].mPosition.x;
		// For example, -2.3 % 1 is -0.3, and the absolute value puts the point 30% of the way
		// toward the next entry.
		float zPos = Mathf.Abs( ( mPlacements[placementIndex].mPosition.z % 1f ) );
		float yPos = mPlacements[placementIndex].mPosition.y;

		Vector3 localRightPos = rightPos0 * ( 1f - zPos ) + rightPos1 * zPos;
		Vector3 localLeftPos = leftPos0 * ( 1f - zPos ) + leftPos1 * zPos;

		Vector3 localDirection = ( localRightPos - localLeftPos ).normalized;
		Vector3 localOrigin = localRightPos * 0.5f + localLeftPos * 0.5f;

		// The result is the midpoint of the interpolated left and right points (each one unit from
		// the spine), moved by x along the normalized right direction and by y straight up.
		return localOrigin + localDirection * xPos + Vector3.up * yPos;
	}

	public Quaternion GetWorldRotation( LocalTransform[] mSpine, int placementIndex )
	{
		if ( placementIndex >= mPlacements.Length )
		{
			return Quaternion.identity;
		}

		int spineIndex = this.GetSpineIndex( placementIndex );
		if ( spineIndex < 0 ||
             mSpine.Length <= ( spineIndex + 1 ) )
		{
			return Quaternion.identity;
		}

		return mPlacements[placementIndex].mRotation * Quaternion.Slerp( mSpine[spineIndex].mRotation, mSpine[spineIndex + 1].mRotation, mPlacements[placementIndex].mPosition.z % 1f );
	}

	public string mName = string.Empty;

	[SerializeField]
	private LocalTransform[] mPlacements = new LocalTransform[] { };
}

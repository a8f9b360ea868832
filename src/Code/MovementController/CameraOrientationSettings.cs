/*
 * Holds camera offsets as a ScriptableObject asset. It keeps a default position offset and
 * look-point offset for normal cameras and for boss cameras, plus per-map overrides in two arrays.
 * GetCameraOrientation picks the boss or normal array and takes the first entry whose m_MapID
 * matches. When no entry matches, it falls back to that mode's defaults. The motion curve defaults
 * to a straight line from (0,0) to (1,1).
 */
using UnityEngine;

[System.Serializable]
public class CameraOrientationSettings : ScriptableObject
{
	[System.Serializable]
	public class MapSpecificOrientation
	{
		public string m_Name = string.Empty;
		/// <summary>
		/// An entry left at the default -1 only matches a lookup for map -1.
		/// </summary>
		public int m_MapID = -1;
		public Vector3 m_CameraPositionOffset = Vector3.zero;
		public Vector3 m_CameraLookPointOffset = Vector3.zero;
	}


	public AnimationCurve m_CameraMotionCurve = new AnimationCurve( new Keyframe( 0f, 0f ),
	                                                                new Keyframe( 1f, 1f ) );

	public Vector3 m_DefaultNormalCameraPositionOffset = Vector3.zero;
	public Vector3 m_DefaultNormalCameraLookPointOffset = Vector3.zero;

	public Vector3 m_DefaultBossCameraPositionOffset = Vector3.zero;
	public Vector3 m_DefaultBossCameraLookPointOffset = Vector3.zero;

	public MapSpecificOrientation[] m_NormalCameraOrientations = new MapSpecificOrientation[] { };
	public MapSpecificOrientation[] m_BossCameraOrientations = new MapSpecificOrientation[] { };

	public void GetCameraOrientation( int mapID, bool boss, out Vector3 positionOffset, out Vector3 lookPointOffset )
	{
		if ( boss )
		{
			// Array.Find returns the first match or null. With duplicate map IDs, later entries
			// are never used.
			MapSpecificOrientation currentOrientation = System.Array.Find( m_BossCameraOrientations, x => x.m_MapID == mapID );

			if ( currentOrientation == null )
			{
				positionOffset = m_DefaultBossCameraPositionOffset;
				lookPointOffset = m_DefaultBossCameraLookPointOffset;
			}
			else
			{
				positionOffset = currentOrientation.m_CameraPositionOffset;
				lookPointOffset = currentOrientation.m_CameraLookPointOffset;
			}
		}
		else
		{
			MapSpecificOrientation currentOrientation = System.Array.Find( m_NormalCameraOrientations, x => x.m_MapID == mapID );

			if ( currentOrientation == null )
			{
				positionOffset = m_DefaultNormalCameraPositionOffset;
				lookPointOffset = m_DefaultNormalCameraLookPointOffset;
			}
			else
			{
				positionOffset = currentOrientation.m_CameraPositionOffset;
				lookPointOffset = currentOrientation.m_CameraLookPointOffset;
			}
		}
	}
}

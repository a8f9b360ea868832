/*
 * Draws editor gizmos for numbered marker children and builds waypoint lists from them. Markers
 * are found by child path "g<group>/<kind><index>", and the gizmo pass tries groups and indices 0
 * to 9. "p" markers draw as yellow spheres joined to the same index in the next group, "e" as red
 * spheres, "es" as red cubes and "c" as a blue sphere. getWaypoints returns a "p" marker's
 * children in order, followed by the marker itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapStartingPositions : MonoBehaviour
{

	void OnDrawGizmos()
	{
		for ( int groupNum = 0; groupNum < 10; ++groupNum )
		{
			for ( int numPos = 0; numPos < 10; ++numPos )
			{
				Transform positionMarker = transform.FindChild( "g" + groupNum + "/p" + numPos );
				if ( positionMarker != null )
				{
					drawPositionGizmo( positionMarker, Color.yellow );
				}

				Transform enemyMarker = transform.FindChild( "g" + groupNum + "/e" + numPos );
				if ( enemyMarker != null )
				{
					drawPositionGizmo( enemyMarker, Color.red );
				}

				Transform specialEnemyMarker = transform.FindChild( "g" + groupNum + "/es" + numPos );
				if ( specialEnemyMarker != null )
				{
					drawPositionGizmo( specialEnemyMarker, Color.red, "cube" );
				}

				Transform nextRow = transform.FindChild( "g" + ( groupNum + 1 ) + "/p" + numPos );
				if ( positionMarker != null &&
				     nextRow != null )
				{
					Gizmos.color = Color.yellow;
					Gizmos.DrawLine( positionMarker.transform.position, nextRow.transform.position );
				}
			}

			Transform zoomCenterMarker = transform.FindChild( "g" + groupNum + "/c" );
			// No null check is needed here, since drawPositionGizmo returns early when a group has
			// no center marker.
			drawPositionGizmo( zoomCenterMarker, Color.blue );
		}
	}

	private void drawPositionGizmo( Transform t, Color c, string shape = "sphere" )
	{
		if ( t == null )
		{
			return;
		}

		Gizmos.color = c;

		// Any shape other than "sphere" or "cube" sets the colour but draws nothing.
		if ( shape.Equals( "sphere" ) )
		{
			Gizmos.DrawSphere( t.position, 1f );
		}
		else if ( shape.Equals( "cube" ) )
		{
			Gizmos.DrawCube( t.position, Vector3.one );
		}
	}

	public Vector3[] getWaypoints( int groupNum, int spot )
	{
		List<Vector3> ourWaypoints = new List<Vector3>();

		Transform parent = this.transform.FindChild( "g" + groupNum + "/p" + spot );

		foreach ( Transform child in parent )
		{
			ourWaypoints.Add( child.position );
		}

		ourWaypoints.Add( parent.position );

		return ourWaypoints.ToArray();
	}
}

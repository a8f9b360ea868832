/*
 * A component whose Start is empty, so it adds no behaviour of its own.
 */
using UnityEngine;

public class HeadMarker : MonoBehaviour 
{
	#region Private Functions

	void Start()
	{

	}

	#endregion
}

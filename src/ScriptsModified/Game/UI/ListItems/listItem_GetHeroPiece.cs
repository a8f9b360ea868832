/*
 * A MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_GetHeroPiece : MonoBehaviour 
{
	//------------------------------------
	void Start () 
	{
	
	}
	
	//------------------------------------
	void Update () 
	{
	
	}
}

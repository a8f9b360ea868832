using UnityEngine;
using JalrilorMarathon;

public class AnimReplacementTester : MonoBehaviour 
{
	void Start () 
	{
	}
}

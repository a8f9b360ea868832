/*
 * Component whose Start and Update are empty, so it does nothing at runtime.
 */
using UnityEngine.UI;
using UnityEngine;

public class SummonSrollList : MonoBehaviour
{
	void Start ()
	{
	}
	

	void Update ()
	{
	}
}

/*
 * A MonoBehaviour whose per-frame Update is empty, so it does nothing.
 */
using UnityEngine;

public class DevBattleInputCheat : MonoBehaviour 
{
	void Update () 
	{
	}
}

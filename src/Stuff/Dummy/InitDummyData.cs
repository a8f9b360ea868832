/*
 * Holds one static method, initDummyData, whose body is empty.
 */
using UnityEngine;

public class InitDummyBattle
{
	public static void initDummyData()
	{
	}
}

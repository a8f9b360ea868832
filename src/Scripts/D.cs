/*
 * Static logging gates: UI and battle messages reach the Unity console only while their flag is
 * on, and screen text reaches a debug canvas only once one is assigned.
 */
using UnityEngine;

public class D
{

	public static IDebugCanvas dcm;

	public static bool uiLogginOn = true;
	public static bool battleLoggingOn = true;

	public static void LogToScreen(string text)
	{
		// Screen logging does nothing until dcm is assigned.
		if (dcm == null) return;
		dcm.addText(text);
	}
	
	public static void LogUI(string message)
	{
		if (!uiLogginOn) return;
		Debug.Log (message);
	}
	public static void LogWarningUI(string message)
	{
		if (!uiLogginOn) return;
		Debug.LogWarning (message);
	}
	public static void LogErrorUI(string message)
	{
		if (!uiLogginOn) return;
		Debug.LogError (message);
	}

	public static void Log(string message)
	{
		if (!battleLoggingOn) return;
		Debug.Log (message);
	}
	public static void LogWarning(string message)
	{
		if (!battleLoggingOn) return;
		Debug.LogWarning (message);
	}
	public static void LogError(string message)
	{
		if (!battleLoggingOn) return;
		Debug.LogError (message);
	}
}

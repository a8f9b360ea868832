using UnityEngine;

/// <summary>
/// Static globals that keep their values across scene loads for the whole process.
/// </summary>
public class BlitzHelper {
	//Used to allow us to skip the start scene flow
	public static bool startSceneRan = false;
	public static string playerPrefType;
	public static string assetType;
	public static string abTest;
	public static string internalVersion = "0.001";
	public static LocalUser currentUser = null;
}

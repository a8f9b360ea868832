using UnityEngine;

/// <summary>
/// Build settings kept as an asset on StartScene; StartSceneManager copies the internal version into
/// BlitzHelper.internalVersion.
/// </summary>
public class SettingsScriptableObject : ScriptableObject
{
	public int internalGameVersion;
}

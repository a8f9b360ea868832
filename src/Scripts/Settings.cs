/// <summary>
/// Where the game finds its server, asset bundles and JSON files (filled from the endpoints reply at
/// start, see StartSceneManager.InitializeFromEndpoints), and the player's language.
/// </summary>
public static class Settings
{
	public static string serverAddress;
	public static string assetBundleAddress;
	public static string jsonAddress;
	public static string enviroment;
	public static string language = "EN";
	public static bool loadCustomSettingsScene = false;

	/// <summary>
	/// The server's AES key, obfuscated (ServerManager.ToggleObfuscateString gives it back).
	/// </summary>
	public static string encryptionKey = "";
}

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

	/// <summary>
	/// Where the development scenes (the battle tester) download the server list: a setting, as the endpoints' address is.
	/// </summary>
	public static string serverListAddress;
	public static string language = "EN";
	public static bool loadCustomSettingsScene = false;

	/// <summary>
	/// The server's AES key, obfuscated (ServerManager.ToggleObfuscateString gives it back).
	/// </summary>
	public static string encryptionKey = "B\u0173\u0277\u0369\u0466\u0536\u0669\u076d\u0879\u0979\u0a72\u0b38\u0c7d\u0d7d\u0e3f\u0f70\u1075\u117c\u1223\u1366\u1469\u1572\u1627\u173a\u183a\u192a\u1a64\u1b7c\u1c70\u1d66\u1e71\u1f20";
}

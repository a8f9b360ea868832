/*
 * Sends every PlayerPrefs read, write and delete through a key suffix chosen by the game mode, so
 * each environment keeps its own stored values. setupGameMode writes that suffix, plus a matching
 * asset type, into the shared BlitzHelper fields. It should run before any lookup, because keys
 * used earlier get no suffix and are stored apart from the later ones.
 */
using UnityEngine;

// Wrapper for Unity's player prefs, that appends the environment to the key to avoid key collision
public class BlitzPlayerPrefs
{
	public const string CURRENT_LOGIN = "currentLogin";

	public enum GameMode { Dev, Stable, RC, Release };

	public static bool HasKey( string key)
	{
		key = getBlitzKey( key);
		return PlayerPrefs.HasKey( key);
	}
	public static string GetString( string key)
	{
		key = getBlitzKey( key);
		return PlayerPrefs.GetString( key);
	}
	public static int GetInt( string key, int defaultValue = 0)
	{
		key = getBlitzKey( key);
		return PlayerPrefs.GetInt( key, defaultValue);
	}
	public static void SetInt( string key, int value)
	{
		key = getBlitzKey( key);
		PlayerPrefs.SetInt( key, value);
	}
	public static void DeleteKey( string key)
	{
		key = getBlitzKey( key);
		PlayerPrefs.DeleteKey( key);
	}
	public static void SetString( string key, string val)
	{
		key = getBlitzKey( key);
		PlayerPrefs.SetString( key, val);
	}

	private static string getBlitzKey( string key)
	{
		// With no suffix set the key is used as given; in Dev mode "currentLogin" becomes
		// "currentLogindev".
		if( BlitzHelper.playerPrefType != null)
			key += BlitzHelper.playerPrefType;

		return key;
	}

	// playerprefs and Content Downloaders are on different environments.
	public static void setupGameMode( GameMode gameMode)
	{
		switch( gameMode)
		{
		case GameMode.Dev:
			BlitzHelper.playerPrefType = "dev";
			BlitzHelper.assetType = "dev";
			break;
		case GameMode.Release:
			BlitzHelper.playerPrefType = "release";
			BlitzHelper.assetType = "release";
			break;
		case GameMode.Stable:
			BlitzHelper.playerPrefType = "stable";
			BlitzHelper.assetType = "stable";
			break;
		case GameMode.RC:
			BlitzHelper.playerPrefType = "rc";
			BlitzHelper.assetType = "rc";
			break;
		default:
			BlitzHelper.playerPrefType = null;
			BlitzHelper.assetType = null;
			break;
		}
	}


}

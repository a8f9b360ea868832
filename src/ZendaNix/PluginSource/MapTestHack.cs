/*
 * Loads a test asset bundle from the streaming assets folder while a scene component's switch is
 * on, and answers by bundle name whether to use it. The loaded bundle is kept in a static field
 * shared by every instance.
 */
using UnityEngine;

[System.Serializable]
public class MapTestHack : MonoBehaviour{
	public bool on=false;
	public string testABPath = string.Empty;

	public  AssetBundle testBundle
	{
		get
		{
            if (!on)
			{
                return null;
             }
             else if (cache != null)
             {
                 return cache;
             }
			WWW www = new WWW("file://" + Application.streamingAssetsPath + "/" + testABPath);
            cache = www.assetBundle;
			return www.assetBundle;
		}
	}
	private static AssetBundle cache = null;

	//use in MapInfo
	public static bool ISHackActiveForThisBundle(string bundleName){
		MapTestHack mHack = FindObjectOfType<MapTestHack>();
		if (mHack==null){
			return false;
		}
		if (!mHack.on){
			return false;
		}
		// Substring test, so any path containing bundleName matches; reading testBundle here may
		// load the bundle.
		if ( mHack.testABPath.Contains(bundleName) && mHack.testBundle !=null)
        {
            return true;
		}
		return false;
	}

	public static AssetBundle GetBundle(){
		MapTestHack mHack = FindObjectOfType<MapTestHack>();
		if (mHack==null){
			return null;
		}
		return mHack.testBundle;
	}

}

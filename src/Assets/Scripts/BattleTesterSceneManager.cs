/*
 * Boots the battle tester scene as one Start coroutine. It shows the big loading screen, fetches
 * the server list and points the environments, menus and characters bundle managers at the first
 * server's bundle location. It then waits for their size and prefab callbacks, initializes their
 * manifests, waits for bindata, and downloads sprite and character image bundles. Last, it
 * initializes the class database, calls battleTester.Setup and hides the loading screen. A failed
 * or empty server list ends the coroutine early with the loading screen still shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class BattleTesterSceneManager : MonoBehaviour {
	public menu_BattleTester battleTester;
	public GameObject masterAudioPrefab;
	public GameObject loadingManagerPrefab;

	IEnumerator Start() {
		// initialization and object setting
		LoadingManager preExistingLoadingManager = FindObjectOfType<LoadingManager>();
		// An existing loading manager is reused; only when none exists is one created and kept
		// across scene loads, so the Singleton lookup below has an instance.
		if (preExistingLoadingManager == null) {
			var go = GameObject.Instantiate (loadingManagerPrefab);
			GameObject.DontDestroyOnLoad(go);
		}
		LoadingManager.LoadingMethod showBigLoad = Singleton<LoadingManager>.Instance.ShowBigLoad;
		showBigLoad(null, -1, null);
		while (Singleton<LoadingManager>.Instance.isFading) {
			yield return null;
		}

		QualitySettings.SetQualityLevel(1);
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}
		Input.multiTouchEnabled = false;
		GameObject masterAudioGO = GameObject.Instantiate(masterAudioPrefab);
		GameObject.DontDestroyOnLoad(masterAudioGO);

		// Get server_list
		System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		// Seconds since the Unix epoch are appended as a query parameter, so each request URL
		// differs.
		int cur_time = (int) (System.DateTime.UtcNow - epochStart).TotalSeconds;
		string urlBuild = Settings.serverListAddress + "?t="+cur_time.ToString();
		WWW www = new WWW(urlBuild);
		yield return www;
		if (www.error != null) {
			yield break;
		}
		var list = JsonConvert.DeserializeObject<Dictionary<string,DevStartManager.servListObj>>(www.text);
		var serv = list.Values.FirstOrDefault();
		if (serv == null) {
			yield break;
		}

		// bundle manager initializer
		var managers = new string[] {"environments", "menus","characters"};

		// Each manager's GetSizes and GetPrefabs callbacks bump these counters; the wait loop
		// below ends once both reach three.
		var sizesComplete = 0;
		var prefabsComplete = 0;
		foreach (var manager in managers) {
			AssetBundleManager.getInstance(manager).SetSourceAssetBundleURL(serv.assetBundleLocation+manager);
			AssetBundleManager.getInstance(manager).GetSizes(() => {sizesComplete++;});
			AssetBundleManager.getInstance(manager).GetPrefabs(() => {prefabsComplete++;});
		}

		while (sizesComplete < managers.Length || prefabsComplete < managers.Length) {
			yield return null;
		}

		foreach (var manager in managers) {
			var request = AssetBundleManager.getInstance(manager)
				.Initialize(error => Debug.LogError("Error downloading asset bundle manifest: " + error));
			if (request != null) {
				yield return request;
			}
			// Each manager unloads its bundles except the one keyed "menus;bindata".
			AssetBundleManager.getInstance(manager).UnloadAllExcept(new List<string>{"menus;bindata"});
		}

		#region load bindata

		AssetBundleLoadOperation bindataOp = null;
		bool bindataAnswered = false;
		AssetBundleManager.GetAssetBundle("bindata", delegate(AssetBundleLoadOperation op) {
			bindataOp = op;
			bindataAnswered = true;
		});
		// no operation: the bundle is loaded already (back from a test battle, which keeps bindata)
		while (!bindataAnswered || (bindataOp != null && !bindataOp.IsDone())) {
			yield return null;
		}
		#endregion

		HashSet<string> assetBundlesToDownload = new HashSet<string>() {
			"sprite_storyavatar_bundle",
			"sprite_background_bundle",
			"sprite_property_bundle"
		};

		List<string> prefabsToDownload = new List<string>() {
			"ClassDB_UnitClasses"
		};

		// Each character with an image adds that prefab name, so its bundle joins the batch
		// download.
		foreach (var c in GSStaticData<GSCharacter>.data.Values) {
			if (c.image != null) {
				prefabsToDownload.Add (c.image);
			}
		}

		foreach (var assetBundleName in Singleton<ABM>.Instance.GetAssetBundleNamesForPrefabNames(prefabsToDownload, true)) {
			assetBundlesToDownload.Add (assetBundleName);
		}

		yield return Singleton<ABM>.Instance.batchDownloadAssetBundlesCoroutine (assetBundlesToDownload.ToList(),
			delegate(float progress) {
				// Download progress is forwarded to the loading screen.
				Singleton<LoadingManager>.Instance.progress = progress;
			}, null, null);

		DB.ClassDB.init();

		battleTester.Setup();

		Singleton<LoadingManager>.Instance.HideBigLoad(false);
	}

	/// <summary>
	/// Loads c.image asynchronously and stores the sprite under c.id; the logged count is taken
	/// before this sprite is stored.
	/// </summary>
	private void GetSprite(GSCharacter c, Dictionary<string, Sprite> sprites) {
		Singleton<ABM>.Instance.GetSpriteAsync (c.image, delegate(Sprite sprite) {
			Debug.Log("sprite "+(sprite != null ? sprite.name : "(null)")+" loaded ("+sprites.Count+"/"+GSStaticData<GSCharacter>.data.Values.Count+") for "+(c != null ? c.displayName+" "+c.name : "(null)"));

			sprites[c.id] = sprite;
		});
	}
}

/*
 * Provides a generic base for static data tables. Each closed type T gets its own static cache of
 * rows keyed by string id, because statics are separate per generic instantiation. Reading data
 * loads a TextAsset named after the table on demand, unless the table is server-only; those tables
 * need a Fill call first. ByID reads rows from that cache.
 */
using DG.Tweening;
using Facebook.Unity;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GSStaticData<T> {
	public string id;

	private static List<string> uploadList = new List<string>() {
		"Character",
		"Properties",
		"LevelExperience",
		"Pet",
		"LevelUnlock",
		"SummonKey",
		"SummonGroup",
		"Schedule",
		"ChallengeEvent",
		"ChallengeEventBattle",
        "News",
        "StoreEvent",
        "ExpEvent",
    };

    /// <summary>
    /// Tables listed here are never loaded from local assets or saved to binary. They exist only
    /// after a Fill call.
    /// </summary>
    private static List<string> serverOnly = new List<string>()
    {
        "Schedule",
        "ChallengeEvent",
        "ChallengeEventBattle",
        "News",
        "StoreEvent",
        "ExpEvent",
    };

    protected static string _tableName = null;
	/// <summary>
	/// Computed once per T and cached. For example, GSLevelExperience becomes "LevelExperience",
	/// which then names both the asset to load and the entry checked against serverOnly.
	/// </summary>
	protected static string tableName {
		get {
			if (_tableName == null) {
				var className = typeof(T).Name;
				if (className.StartsWith("GS")) {
					className = className.Substring(2);
				}
				_tableName = className;
			}
			return _tableName;

		}
	}
		
	private static Dictionary<string, T> _data = null;
	/// <summary>
	/// If loading fails, _data stays null, so each later read retries the load and logs the error
	/// again.
	/// </summary>
	public static Dictionary<string, T> data {
		get {
            // If the data dictionary isn't filled...
			if (_data == null) {
                if (!serverOnly.Contains(tableName))
                {
                    LoadFromBinary();
                }
                else
                {
                    Debug.LogError("Trying to retrieve data from server-only " + tableName + " before it's been filled");
                }
			}
			return _data;
		}
	}

	/// <summary>
	/// Returns default(T), which is null for class rows, for an empty id, an unloaded table or an
	/// unknown id. Only the unknown id is logged.
	/// </summary>
	public static T ByID(string id) {
		if (data == null || string.IsNullOrEmpty(id)) {
			return default(T);
		}
		if (!data.ContainsKey(id)) {
			Debug.LogError(tableName + ": could not find id \"" + id + "\"");
			return default(T);
		}
		return data[id];
	}

	public static void Fill(Dictionary<string, T> data) {
		_data = data;
	}

	/// <summary>
	/// Serializes the raw sheet rows to JSON so that Newtonsoft maps each field dictionary onto T's
	/// fields. It also logs that text and returns it for Upload.
	/// </summary>
	public static string Fill(Dictionary<string, Dictionary<string, object>> data) {
		var content = JsonConvert.SerializeObject(data, Formatting.Indented);
		Debug.Log(tableName + ":\n" + content);
		var settings = new JsonSerializerSettings();
		settings.Converters.Add(new StringEnumConverter{CamelCaseText=true});
		_data = JsonConvert.DeserializeObject<Dictionary<string, T>> (content);
        return content;
	}

	/// <summary>
	/// Fill has to run first because it produces both the cache and the JSON text passed to Upload.
	/// Server-only tables skip SaveToBinary.
	/// </summary>
	public static void FillAndSave(Dictionary<string, Dictionary<string, object>> data) {
		var json = Fill(data);
		Upload(json);
        if (!serverOnly.Contains(tableName))
        {
            SaveToBinary();
        }
	}
    
    public static void Upload(string json) {
    
    }

    private static string editorPath {
		get {
			return "Assets/ExternalData/bindata/Google Sheets/" + tableName + ".bytes";
		}
	}

	public static void SaveToBinary() {
		Debug.LogError("Can't save binary data outside Unity");
	}

	public static void EnsureLoadedFromBinary() {
		if (_data == null) {
			LoadFromBinary();
		}
	}

	public static void LoadFromBinary() {
		TextAsset textAsset = Singleton<ABM>.Instance.loadAsset<TextAsset>(tableName);

        // Throw an error if the textAsset isn't found
        if (textAsset == null)
        {
            Debug.LogError("Trying to access " + tableName + " before its assetbundle is loaded.");

            _data = null;
            return;
        }

        // Otherwise, if the text asset is found...
        if (textAsset != null) {
			// Deserializes through the shared ObjectSerializer singleton for this dictionary type.
			_data = SingletonWithoutMonoBehaviour<ObjectSerializer<Dictionary<string, T>>>.Instance.GetSerializedObjectFromTextAsset(textAsset);
		}
	}

	public virtual void ClearCache() {
		
	}
		
	public override string ToString () {
		return "{" + base.ToString() + "} " + id;
	}
		
}

using System;
using System.IO;
using UnityEngine;

// This data is used to specify external prefabs to get
// placed in the test world at runtime.
// Primarily used for debugging assets outside of a regular prefab setup.
[Serializable]
public class TestEnvironment {
  /// <summary>
  /// bundlePath is relative to Application.dataPath; returns null when the file is missing.
  /// </summary>
  public static GameObject LoadPrefab( string bundlePath, string prefabName ) {
    var path = Application.dataPath + "/" + bundlePath;
    if ( File.Exists( path ) == false ) {
      Debug.LogError( "TestEnvironment.LoadPrefab: Could not find asset bundle at path " + path + "." );
      return null;
    }
    var call = new WWW( "file://" + path );
    var bundle = call.assetBundle;

    var prefab = bundle.LoadAsset<GameObject>( prefabName );
    // Unload(false) frees the bundle but keeps loaded assets, so the returned prefab stays usable.
    bundle.Unload( false );

    return prefab;
  }

  public string m_MapBundlePath = string.Empty;
  public string m_MapPrefabName = string.Empty;
}

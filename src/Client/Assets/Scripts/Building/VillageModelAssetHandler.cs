/*
 * Loads the village model prefab through ABM's asynchronous asset call, instantiates it, keeps a
 * copy of the scene's current lightmaps and finds the model's camera. InstantiateAssets is a
 * coroutine that yields each frame until the callback sets its local done flag. A caller that
 * yields on it resumes only once m_VillageModel, m_VillageCamera and the lightmap copy are set.
 * SetSceneLightMapsToVillage puts that copy back, so it needs InstantiateAssets to have finished
 * first.
 */
using System.Collections;
using UnityEngine;

public class VillageModelAssetHandler : MonoBehaviour {
  public const string villageModelAssetName = "Village03_Main";

  private LightmapData[] m_LightmapsVillage;
  private LightmapData[] m_LightmapsInterior;

  [System.NonSerialized]
  public GameObject m_VillageModel;
  [System.NonSerialized]
  public Camera m_VillageCamera;

  public IEnumerator InstantiateAssets() {
    bool done = false;
    ABM.Instance.GetAssetAsync<GameObject>( villageModelAssetName, ( modelPrefab ) => {
      if ( modelPrefab == null ) {
        Debug.LogError( "The village bundle doesn't have the Village03_Main prefab in it." );
      }
      m_VillageModel = Instantiate( modelPrefab );
      m_VillageModel.name = "VillageModel";

      // The near and far textures of each lightmap go into new LightmapData objects, so this set
      // stays as captured if the scene's lightmap array is later replaced.
      m_LightmapsVillage = new LightmapData[LightmapSettings.lightmaps.Length];
      for ( int i = 0; i < m_LightmapsVillage.Length; ++i ) {
        m_LightmapsVillage[i] = new LightmapData();
        m_LightmapsVillage[i].lightmapNear = LightmapSettings.lightmaps[i].lightmapNear;
        m_LightmapsVillage[i].lightmapFar = LightmapSettings.lightmaps[i].lightmapFar;
      }

      ABM.Instance.unloadPrefabsAssetBundle( villageModelAssetName );
      m_VillageCamera = m_VillageModel.GetComponentInChildren<Camera>();
      done = true;
    } );
    while ( done == false ) {
      yield return null;
    }
  }

  private void ShaderFix( GameObject parentObj ) {
    
  }

  public void SetSceneLightMapsToVillage() {
    LightmapSettings.lightmaps = m_LightmapsVillage;
    LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
  }
}

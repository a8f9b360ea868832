/*
 * On Awake, applies a scene's lighting setup. First, each child MeshRenderer whose GameObject
 * carries a Core.RendererInfoStorage has its colliders, shaders, lightmap info and vertex colours
 * set up. Then ambient light is forced to black at zero intensity, and fog settings are copied
 * from the inspector fields. Finally, the lightmap list is rebuilt from m_Lightmaps, so each
 * entry's array position becomes its lightmap index.
 */
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
	[System.Serializable]
	public class Lightmap
	{
		public Texture2D m_Far;
		public Texture2D m_Near;
	}

	private static readonly float AMBIENT_INTENSITY = 0f;
	private static readonly Color AMBIENT_COLOR = Color.black;

	// Transfer our renderer info to where it needs to go.
	void UnpackRendererInfo()
	{
		MeshRenderer[] meshRenderers = transform.GetComponentsInChildren<MeshRenderer>();
		foreach ( MeshRenderer mr in meshRenderers )
		{
			// Renderers without the storage component keep their current setup.
			Core.RendererInfoStorage renderInfo = mr.gameObject.GetComponent<Core.RendererInfoStorage>();
			if ( renderInfo == null )
			{
				continue;
			}
				
			renderInfo.SetupMeshColliders();
			renderInfo.SetupShaders();
			renderInfo.SetupLightmapInfo();
			renderInfo.SetupVertexColors();
		}
	}

	void SetupLighting()
	{
		UnpackRendererInfo();

		RenderSettings.ambientIntensity = AMBIENT_INTENSITY;
		RenderSettings.ambientLight = AMBIENT_COLOR;
		RenderSettings.fog = m_FogOn;
		RenderSettings.fogColor = m_FogColor;
		RenderSettings.fogMode = m_FogMode;
		RenderSettings.fogDensity = m_FogDensity;
		RenderSettings.fogStartDistance = m_FogStart;
		RenderSettings.fogEndDistance = m_FogEnd;

		// An empty m_Lightmaps leaves the scene with no lightmaps.
		LightmapData[] lightmaps = new LightmapData[m_Lightmaps.Length];
		for ( int lightmapIndex = 0; lightmapIndex < lightmaps.Length; ++lightmapIndex )
		{
			lightmaps[lightmapIndex] = new LightmapData();
			lightmaps[lightmapIndex].lightmapNear = m_Lightmaps[lightmapIndex].m_Near;
			lightmaps[lightmapIndex].lightmapFar = m_Lightmaps[lightmapIndex].m_Far;
		}
		LightmapSettings.lightmaps = lightmaps;
		LightmapSettings.lightmapsMode = m_LightmapsMode;
	}

	void Awake()
	{
		SetupLighting();
	}

	public bool m_FogOn = true;
	public Color m_FogColor = Color.white;
	public FogMode m_FogMode = FogMode.ExponentialSquared;
	public float m_FogDensity = 0.015f;
	public float m_FogStart;
	public float m_FogEnd = 100f;
	public LightmapsMode m_LightmapsMode;

	public Lightmap[] m_Lightmaps = new Lightmap[] {};
	public Renderer[] m_ShadowCasters = new Renderer[] {};
}

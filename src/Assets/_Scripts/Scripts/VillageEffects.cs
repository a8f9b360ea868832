/*
 * Spawns village visual effects from a prefab list indexed by EffectType, and offers a static
 * instance through Get.
 */
using UnityEngine;
using System.Collections.Generic;

public class VillageEffects : MonoBehaviour
{
	public Camera m_effectCam;

	// THE ORDER IN THE ENUM AND THE ARRAY MUST MATCH!!!!
	public enum EffectType
	{
		confetti,
		lvlUp,
		lvlUpSmall,
		rankUp, 
		rankUpSmall,

		magicPurpleFlashSmall,
		magicPurpleFlashDouble,

		FX_RewardsChest_Intro,
		FX_Magic_ChestReward_Blue,

		FX_Magic_BlueFlash_Small, 
		FX_Magic_BlueFlash_Double,

		FX_Magic_RedFlash_Small,
		FX_Magic_RedFlash_Double,

		FX_Magic_YellowFlash_Small,
		FX_Magic_YellowFlash_Double,

		FX_Magic_RankUp,

		FX_Magic_Awakening_Particles


	}

	/// <summary>
	/// Prefabs indexed by (int)EffectType, so their order must match the enum.
	/// </summary>
	public List<GameObject> m_effectsList;

	private static VillageEffects s_Singleton = null;
	/// <summary>
	/// Returns null before Awake runs and again after this component is destroyed.
	/// </summary>
	public static VillageEffects Get()
	{
		return s_Singleton;
	}

	/// <summary>
	/// Destroys the effect after lifeTime seconds. It also sets Unity's built-in UI layer, 5, on
	/// the root and its direct children only.
	/// </summary>
	public void InstantiateEffect(EffectType eType, Vector3 worldPos, Vector3 offset = default(Vector3), float lifeTime = 5f)
	{
		GameObject newEffect = null;
		newEffect = GameObject.Instantiate( m_effectsList[(int)eType] ) as GameObject;
		newEffect.transform.position = worldPos + offset;
		Destroy(newEffect, lifeTime);
		newEffect.gameObject.layer = 5;
		for (int i=0; i<newEffect.gameObject.transform.childCount; i++)
		{
			newEffect.gameObject.transform.GetChild(i).gameObject.layer = 5;
		}
	}

	/// <summary>
	/// Places the effect at the rect's world position plus offset and leaves its layers unchanged.
	/// </summary>
	public void InstantiateUIEffect(EffectType eType, RectTransform targetRect, Vector3 offset = default(Vector3), float lifeTime = 5f)
	{
		GameObject newEffect = null;
		newEffect = GameObject.Instantiate( m_effectsList[(int)eType] ) as GameObject;
		newEffect.name = "UI effect";
		newEffect.transform.position = targetRect.transform.position + offset;
		Destroy(newEffect, lifeTime);
	}


	void Awake()
	{
		s_Singleton = this; // setup the singleton
	}

	void OnDestroy()
	{
		s_Singleton = null; // clear it when we are gone
	}
}

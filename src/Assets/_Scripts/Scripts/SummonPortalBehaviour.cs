/*
 * Runs the village summoning portal's on-screen sequence: camera moves, the idle and active portal
 * effects, the summoned hero model and the hero-piece reward. Activate moves the camera and arms a
 * short timer, after which Update swaps the idle sequence for the active one. Deactivate undoes
 * all of this. A summon calls StartSummonSequence first, for the loading effect and the key
 * choice. It then calls SpawnHero, whose coroutine loads the model, calls SpawnShared to start the
 * effect and the countdown, and sets up hero pieces. Update counts the timers down and reveals the
 * hero, the UI objects, the result menu and the hero pieces in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Core;
using DG.Tweening;

public class SummonPortalBehaviour : MonoBehaviour
{
    /// <summary>
    /// Indexed by rarity minus one in SpawnShared and clamped to the array bounds, so rarity 1 uses
    /// element 0 and rarity 5 uses element 4.
    /// </summary>
    public GameObject[] m_SummoningFXPrefab = new GameObject[5];
	public AnimationCurve m_HeroPieceZingCurve;
	public Transform m_HeroPieceAnimationTarget;
    public GameObject m_SummoningFXPrefabTutorial;
	public GameObject m_HeroPieceFXPrefab;

    /// <summary>
    /// Prefab names of the summon keys. StartSummonSequence matches a name here to choose
    /// mKeyIndex, and SpawnShared loads the prefab with that name asynchronously.
    /// </summary>
    public string[] m_KeyNames = new string[0];
    /// <summary>
    /// Indexed by hero-piece quantity minus one and clamped, so a quantity of 3 uses element 2 and
    /// any larger quantity falls back to the last element.
    /// </summary>
    public GameObject[] m_HeroPiecePrefabs = new GameObject[0];

    public ItemModel[] m_ItemModels = new ItemModel[0];

    public Transform[] m_ItemLocators = new Transform[0];

    [Serializable]
    public struct ItemModel
    {
        public GameObject prefab;
        public int id;
    }

	public GameObject m_ActiveSequencePrefab;
	public GameObject m_IdleSequencePrefab;
	public GameObject m_LoadingFXPrefab;
	public Material m_Material;

	public float m_MaxScale = 0.85f;
	public float m_SummonDuration = 2.50f;

	private Vector3 mainCameraDefaultPos;
	private Vector3 mainCameraDefaultEulers;

    /// <summary>
    /// Set by StartSummonSequence to refuse a second summon. ShowHero and ShowResultUI clear it
    /// again.
    /// </summary>
    public bool m_isSummoning = false;
	private GameObject mSummonFX = null;
	private GameObject mHeroPieceFX = null;
    private GameObject mActiveObject = null;
    private GameObject mIdleObject = null;
    private GameObject mLoadingFX = null;
    public GameObject mSummonObject1 = null;
    public GameObject mSummonObject2 = null;
    private GameObject mUIObject1 = null;
    private GameObject mUIObject2 = null;

    private GameObject villageSummonRef = null;
	/// <summary>
	/// These countdowns are in seconds. A value of -1 means idle, and Update only acts on a timer
	/// while it is above zero.
	/// </summary>
	private float mCameraAnimationTimer = -1f;
	private float mCharacterTimer = -1f;
	private float mHeroPieceTimer = -1f;

	private int mKeyIndex;
	private int m_Rarity = 0;

    private HashSet<int> m_LoadedUnits = new HashSet<int>();

    private bool isWaitingForAssetLoad;

	// Use this for initialization
	void Start()
	{
        // The summoning stone is looked up by name once and cached. Activate hides it while the
        // portal is shown, and Deactivate shows it again.
        if (villageSummonRef == null)
        {
            villageSummonRef = GameObject.Find("Village_03_Material(SummoningStone_01)_LMI(0)");
        }

        // The camera pose is captured here so that Deactivate can tween the camera back to it.
        mainCameraDefaultPos = VillageManager.Instance.villageCamera.transform.position;

        mainCameraDefaultEulers = VillageManager.Instance.villageCamera.transform.eulerAngles;

        mIdleObject = Instantiate(m_IdleSequencePrefab);
        mIdleObject.transform.parent = transform;
        mIdleObject.transform.localPosition = Vector3.zero;
        mIdleObject.transform.localRotation = Quaternion.identity;
        SetLayer(mIdleObject);

        mActiveObject = Instantiate(m_ActiveSequencePrefab);
        mActiveObject.transform.parent = transform;
        mActiveObject.transform.localPosition = Vector3.zero;
        mActiveObject.transform.localRotation = Quaternion.identity;
        SetLayer(mActiveObject);

        // Both sequences stay under this transform. Only the idle one starts enabled, and the
        // whole portal stays hidden until Activate.
        mActiveObject.SetActive(false);
		this.gameObject.SetActive(false);
	}

	public void Activate()
	{
        VillageManager.Instance.villageCamera.transform.DOMove(new Vector3(-32f, 8.01f, 105.70f), .5f);
        VillageManager.Instance.villageCamera.transform.DORotate(new Vector3(8.8f, 70.3f, 1.37f), .5f);
        VillageManager.Instance.m_DarkSummonBG.SetActive(true);
		// Update counts this 0.05 s down, then disables the idle sequence and enables the active
		// one.
		mCameraAnimationTimer = 0.05f;
        VillageManager.Instance.SetBottomVisible(false);
        VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true);
        villageSummonRef.SetActive(false);
        this.gameObject.SetActive(true);

        if (VillageManager.Instance.m_SummonAlertKey != null)
        {
            VillageManager.Instance.m_SummonAlertKey.SetShowable(false);
        }
    }

	/// <summary>Undoes Activate: camera back to the village, summoning stone and bars shown, the portal hidden.</summary>
	public void Deactivate()
	{
		// Cancels any idle-to-active swap still pending in Update.
		mCameraAnimationTimer = -1f;
		HideModels();
		if (mActiveObject != null)
			mActiveObject.SetActive(false);
		if (mIdleObject != null)
			mIdleObject.SetActive(true);

		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.villageCamera.transform.DOMove(mainCameraDefaultPos, .5f);
			VillageManager.Instance.villageCamera.transform.DORotate(mainCameraDefaultEulers, .5f);
			VillageManager.Instance.m_DarkSummonBG.SetActive(false);
			VillageManager.Instance.SetBottomVisible(true);

			if (VillageManager.Instance.m_SummonAlertKey != null)
			{
				VillageManager.Instance.m_SummonAlertKey.SetShowable(true);
			}
		}

		if (villageSummonRef != null)
			villageSummonRef.SetActive(true);
		this.gameObject.SetActive(false);
	}

    /// <summary>
    /// Moves the object and every descendant, recursively, to the "character layer".
    /// </summary>
    private void SetLayer(GameObject obj)
    {
		obj.layer = LayerMask.NameToLayer("character layer");

        foreach (Transform t in obj.transform)
        {
            SetLayer(t.gameObject);
        }
    }

    public void StartSummonSequence(GSSummonKey summonData)
    {
        // This guard lasts until ShowHero or ShowResultUI resets the flag, so a second request in
        // that time is logged and dropped.
        if (m_isSummoning)
        {
            Debug.LogError("A double summon has occured! ignoring");
            return;
        }
        m_isSummoning = true;

        if (mLoadingFX != null)
        {
            GameObject.Destroy(mLoadingFX);
        }

        if (mSummonObject1 != null)
        {
            GameObject.Destroy(mSummonObject1);
            mSummonObject1 = null;
        }

        if (mSummonObject2 != null)
        {
            GameObject.Destroy(mSummonObject2);
        }

        mLoadingFX = GameObject.Instantiate(m_LoadingFXPrefab);
        mLoadingFX.transform.parent = transform;
        mLoadingFX.transform.localPosition = Vector3.zero;
        mLoadingFX.transform.localRotation = Quaternion.identity;
        Util.SetLayer(mLoadingFX, "character layer");

        // If no key name matches, mKeyIndex keeps its previous value, which is 0 before any match.
        for (int i = 0; i < m_KeyNames.Length; ++i)
        {
            if (m_KeyNames[i] == summonData.prefabName)
            {
                mKeyIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Creates an empty, inactive holder named "SummonedItems" and returns the summon countdown's
    /// current value.
    /// </summary>
    public float SpawnItems(int[] itemIDs)
    {
        mUIObject1 = null;
        mSummonObject1 = new GameObject("SummonedItems");
        mSummonObject1.transform.parent = transform;
        mSummonObject1.transform.localPosition = Vector3.zero;
        mSummonObject1.transform.localRotation = Quaternion.identity;
        mSummonObject1.SetActive(false);

        return mCharacterTimer;
    }
		
    public void SpawnHero(Character character, GameObject uiObject1, GameObject uiObject2, subMenu_SummonResult summonResultMenu, int heroPieceQuantity, menu_HeroSummoner heroSummoner)
    {
        StartCoroutine(SpawnHeroEnumerator(character, uiObject1, uiObject2, summonResultMenu, heroPieceQuantity, heroSummoner));
    }

    private IEnumerator SpawnHeroEnumerator(Character character, GameObject uiObject1, GameObject uiObject2, subMenu_SummonResult summonResultMenu, int heroPieceQuantity, menu_HeroSummoner heroSummoner)
    {
        if (mSummonFX != null)
        {
            GameObject.Destroy(mSummonFX);
        }

        if (mHeroPieceFX != null)
        {
            GameObject.Destroy(mHeroPieceFX);
        }

        if (mSummonObject1 != null)
        {
            GameObject.Destroy(mSummonObject1);
            mSummonObject1 = null;
        }
		
		Debug.Log("SummonPortalBehaviour.SpawnHeroEnumerator: Starting asset load.");
        isWaitingForAssetLoad = true;
        float loadStartTime = Time.realtimeSinceStartup;
		// The model loads asynchronously under this transform. The callback below reports the
		// result and clears isWaitingForAssetLoad, which ends the wait loop.
		MenuModelLoader.Load3DModel(character.classID, transform, (0.30f * Vector3.up) + (3.00f * Vector3.forward), Quaternion.Euler(0.00f, -30.00f, 0.00f), m_MaxScale, GameObject.Find("Canvas").GetComponent<Canvas>().worldCamera, gameObject, (GameObject go) => 
		{
			Debug.Log("SummonPortalBehaviour.SpawnHeroEnumerator: Finished asset load.");
			if(go != null)
			{
	            mSummonObject1 = go;
	            mSummonObject1.SetActive(false);
	            // These local scale and position values replace the ones passed to Load3DModel.
	            go.transform.localScale = new Vector3(0.92f, 0.92f, 0.92f);
				go.transform.localPosition = (0.19f * Vector3.right) + (0.30f * Vector3.up) + (0.94f * Vector3.forward);
				go.name = "SummonedHero";
			
	            Core.Util.SetLayer(go, "character layer");
				
				// If no countdown is running, a 0.1 s one starts so that Update reveals the model.
				// SpawnShared later replaces it with m_SummonDuration.
				if (mCharacterTimer <= 0.00f)
				{
					mCharacterTimer = 0.1f;
				}

				// With hero pieces, the model's particles are switched off and each renderer gets
				// m_Material, keeping its original _MainTex texture.
				if (heroPieceQuantity > 0)
				{
					ParticleSystem[] heroParticles = mSummonObject1.GetComponentsInChildren<ParticleSystem>(true);
		
					foreach(ParticleSystem particle in heroParticles)
					{
						particle.gameObject.SetActive(false);
					}
					
					Renderer[] heroMaterials = mSummonObject1.GetComponentsInChildren<Renderer>();

					foreach(Renderer mr in heroMaterials)
					{
						Texture mainTex = mr.material.GetTexture("_MainTex");
						mr.material = m_Material;
						mr.material.mainTexture = mainTex;
					}
				}
			}

            isWaitingForAssetLoad = false;
		});

        // The wait uses real time, so time scale does not affect it. The spinner appears after the
        // shared threshold, and the wait gives up after 8 s. In that case mSummonObject1 may still
        // be null, and ShowHero later logs an error.
        while (isWaitingForAssetLoad)
        {
            if (!heroSummoner.m_LoadingSpinner.gameObject.activeSelf &&
                Time.realtimeSinceStartup - loadStartTime > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION)
            {
                heroSummoner.m_LoadingSpinner.ZoopEvent(true);
            }

            if (Time.realtimeSinceStartup - loadStartTime > 8f)
            {
                break;
            }

            yield return null;
        }

        Debug.Log("SummonPortalBehaviour.SpawnHeroEnumerator: Starting summoning sequence.");
        heroSummoner.m_LoadingSpinner.ZoopEvent(false);

        SpawnShared();

        // SpawnShared has already run by this point, so this rarity only chooses the summon sound:
        // 5 or more is legendary, 3 to 4 is epic, and anything lower is the normal sound.
        m_Rarity = character.rarity;
        if (m_Rarity >= 5)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_legendary");
        }
        else if (m_Rarity >= 3)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_epic");
        }
        else
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon");
        }

        mUIObject1 = uiObject1;
        mUIObject2 = uiObject2;

        m_LoadedUnits.Add(character.classID);

		if (heroPieceQuantity > 0)
		{
			// This is measured from the countdown SpawnShared just set. With the default 2.5 s
			// duration, the hero-piece swap comes at 4.5 s, 2 s after the result menu.
			mHeroPieceTimer = mCharacterTimer + 2f;
			
			int prefabIndex = Mathf.Clamp(heroPieceQuantity - 1, 0, m_HeroPiecePrefabs.Length-1);
            mSummonObject2 = GameObject.Instantiate(m_HeroPiecePrefabs[prefabIndex]);
            mSummonObject2.transform.parent = transform;
            mSummonObject2.transform.localPosition = (0.30f * Vector3.up) + (3.00f * Vector3.forward);
            mSummonObject2.transform.localRotation = Quaternion.identity;			
            mSummonObject2.SetActive(false);
			
			float delay = 1f;
			
			// Each direct child flies to m_HeroPieceAnimationTarget on a random arc. The delays
			// are staggered as 1, 1.25, 1.5 s and so on, and each arrival calls
			// PerformHeroPieceIncrease.
			foreach(Transform heroPiece in mSummonObject2.transform)
			{
				Zinger zinger = heroPiece.gameObject.AddComponent<Zinger>();
				zinger.m_OnComplete = summonResultMenu.PerformHeroPieceIncrease;
				zinger.m_Target = m_HeroPieceAnimationTarget;
				zinger.m_AnimationDuration = 1f;
				zinger.m_EndScale = 0.2f;
				zinger.m_AnimateScale = true;
				zinger.m_AnimationArc = UnityEngine.Random.Range(-1f, 1f);
				zinger.m_AnimationCurve = m_HeroPieceZingCurve;
				zinger.m_Delay = delay;
				zinger.m_DestroyOnComplete = true;
				
				delay += 0.25f;
			}
			
			string imgString = ResourcePaths.PATH_HERO_ICONS + GSCharacter.ByClassID(character.classID).image;
			
			imgString = imgString.Replace('\\', '/');
			// Keeps only the text after the last '/'. For example, "Icons/HeroA" becomes "HeroA",
			// and a path without '/' stays whole.
			string spriteName = imgString.Remove(0, imgString.LastIndexOf('/') + 1);
	        Sprite sprite = Singleton<ABM>.Instance.loadAsset<Sprite>(spriteName);
	        Texture heroIcon = SpriteAsTexture(sprite);
			
			if(heroIcon != null)
			{
				MeshRenderer[] meshRenderers = mSummonObject2.GetComponentsInChildren<MeshRenderer>();
				
				foreach(MeshRenderer meshRenderer in meshRenderers)
				{
					meshRenderer.material.SetTexture("_HeroTex", heroIcon);
				}
			}
		}

        yield return null;
    }

    /// <summary>
    /// Copies the sprite's textureRect pixels into a new Texture2D. GetPixels requires the source
    /// texture to be readable. A null sprite gives null, and the caller then skips the _HeroTex
    /// assignment.
    /// </summary>
    private Texture SpriteAsTexture(Sprite sprite)
    {
        if (sprite == null)
        {
            return null;
        }

        Texture2D heroIcon = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);

        Color[] colors = sprite.texture.GetPixels((int)sprite.textureRect.x,
                                                  (int)sprite.textureRect.y,
                                                  (int)sprite.textureRect.width,
                                                  (int)sprite.textureRect.height);

        heroIcon.SetPixels(colors);
        heroIcon.Apply();

        return heroIcon;
    }
    
    public void SpawnShared()
	{
        mIdleObject.SetActive(false);

        // Starts the countdown that Update uses to reveal the hero, show the first UI object and
        // open the result menu.
        mCharacterTimer = m_SummonDuration;
		
		Animator animator = mActiveObject.GetComponentInChildren<Animator>();
		
		if(animator != null)
		{
			animator.SetBool("hit", true);
		}

        if (m_SummoningFXPrefab.Length == 0)
        {
            Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Empty SummoningFXPrefab array on {0}.", gameObject.name));
            return;
        }

        // Uses m_Rarity as it stands at this call. Values of 0 or below clamp to element 0.
        int fxPrefabIndex = Mathf.Clamp(m_Rarity - 1, 0, m_SummoningFXPrefab.Length - 1);
        GameObject fxPrefab = m_SummoningFXPrefab[fxPrefabIndex];
        if (fxPrefab == null)
        {
            Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Null fx prefab. Check index {0} in SummoningFXPrefab array on {1}.", fxPrefabIndex, gameObject.name));
            return;
        }

        mSummonFX = GameObject.Instantiate(fxPrefab);
        mSummonFX.transform.parent = transform;
        mSummonFX.transform.localPosition = Vector3.zero;
        mSummonFX.transform.localRotation = Quaternion.identity;
        Core.Util.SetLayer(mSummonFX, "character layer");

        Transform key = Core.Util.FindInTransformChildren(mSummonFX.transform, "keyGold_B");

        if (key == null)
        {
            Debug.LogError(string.Format("SummoningPortalBehaviour.SpawnShared: Couldnt find child transform \"keyGold_B\" in fx {0}.", mSummonFX.gameObject.name));
		}

        // The placeholder child "keyGold_B" in the effect is swapped for the chosen key prefab
        // once it loads. The new key copies the placeholder's parent, local transform and name,
        // and then the placeholder is destroyed.
        if (key != null && mKeyIndex >= 0 && mKeyIndex < m_KeyNames.Length && m_KeyNames[mKeyIndex] != null)
		{
            Debug.Log("[SUMMONER] trying to load 3d key: "+m_KeyNames[mKeyIndex]);
            Singleton<ABM>.Instance.GetPrefabAsync(m_KeyNames[mKeyIndex], (aPrefab) =>
            {
                if (aPrefab == null)
                {
                    Debug.LogError("no 3d summon key found in bundles, with name: " + m_KeyNames[mKeyIndex]);
                    return;
                }
            
                GameObject newKeyGo = GameObject.Instantiate(aPrefab);
                Transform newKey = newKeyGo.transform;
                newKey.parent = key.parent;
                newKey.localPosition = key.localPosition;
                newKey.localRotation = key.localRotation;
                newKey.localScale = key.localScale;
                newKey.name = key.name;
                GameObject.Destroy(key.gameObject);
            });
		}

		else
		{
            Debug.LogError("SummonPortalBehaviour.SpawnHero() Couldn't spawn key");
		}
    }

    /// <summary>
    /// Update calls this when under 0.5 s of the countdown remains. It also ends the
    /// summon-in-progress state.
    /// </summary>
    public void ShowHero()
    {
        m_isSummoning = false;

        if (mSummonObject1 == null)
        {
            Debug.LogError("SummonPortalBehaviour.ShowHero() Character is null");
            return;
        }

        mSummonObject1.SetActive(true);
		
        Animator anim = mSummonObject1.GetComponentInChildren<Animator>();
		
		if(anim != null)
		{
			anim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
		}
    }

    void ShowResultUI()
    {
        m_isSummoning = false;
        FindObjectOfType<menu_HeroSummoner>().m_SummonResultMenu.Show();
    }

	/// <summary>
	/// Resetting both timers to -1 stops Update from revealing anything that is still pending.
	/// </summary>
	public void HideModels()
	{
		mHeroPieceTimer = -1f;
		mCharacterTimer = -1f;
	
		if(mUIObject1)
			mUIObject1.SetActive(false);
			
		if(mUIObject2)
			mUIObject2.SetActive(false);

		if(mSummonObject2)
			mSummonObject2.SetActive(false);

		if(mSummonObject1)
			mSummonObject1.SetActive(false);
	}
	
	/// <summary>
	/// Spawns the tutorial summon effect in the same slot as the rarity effect.
	/// </summary>
	public void TutorialShowFx()
	{
		mSummonFX = GameObject.Instantiate(m_SummoningFXPrefabTutorial);
		mSummonFX.transform.parent = transform;
		mSummonFX.transform.localPosition = Vector3.zero;
		mSummonFX.transform.localRotation = Quaternion.identity;
        Core.Util.SetLayer(mSummonFX, "character layer");
	}

    // Update is called once per frame
    void Update()
    {
		if(mCameraAnimationTimer > 0f)
		{
			mCameraAnimationTimer -= Time.deltaTime;
			if(mCameraAnimationTimer <= 0f)
			{
                mIdleObject.SetActive(false);
                mActiveObject.SetActive(true);
			}
		}
	
		if(mCharacterTimer > 0f)
		{
			mCharacterTimer -= Time.deltaTime;
					
			// With the default 2.5 s duration, the hero appears 2.0 s after SpawnShared. The first
			// UI object appears when the countdown reaches about zero.
			if(mSummonObject1 != null && !mSummonObject1.activeSelf && mCharacterTimer < 0.50f)
			{
				ShowHero();
			}
				
			if(mUIObject1 != null && !mUIObject1.activeSelf && mCharacterTimer < Util.EPSILON)
			{
				mUIObject1.SetActive(true);
			}
				
			// The countdown falls to zero or below here, so the result menu opens only once per
			// countdown.
			if(mCharacterTimer <= 0f)
			{
				ShowResultUI();
			}
		}
		
		if(mHeroPieceTimer > 0f)
		{
			mHeroPieceTimer -= Time.deltaTime;
			
			// The hero-piece effect spawns once, 0.5 s before the swap. It goes on the "fx" layer,
			// not the character layer.
			if(mHeroPieceFX == null && mHeroPieceTimer < 0.50f)
			{
				mHeroPieceFX = GameObject.Instantiate(m_HeroPieceFXPrefab);
				mHeroPieceFX.transform.parent = transform;
				mHeroPieceFX.transform.localPosition = Vector3.zero;
				mHeroPieceFX.transform.localRotation = Quaternion.identity;
				Util.SetLayer(mHeroPieceFX, "fx");
			}
			
			// At zero, the first UI object is replaced by the second, and the hero model is
			// replaced by the hero pieces.
			if(mHeroPieceTimer <= 0f)
			{
				if(mUIObject1)
					mUIObject1.SetActive(false);
					
				if(mUIObject2)
					mUIObject2.SetActive(true);

				if(mSummonObject2)
					mSummonObject2.SetActive(true);

				if(mSummonObject1)
					mSummonObject1.SetActive(false);
			}
		}
    }
}

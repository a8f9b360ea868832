/*
 * Runs a hero profile screen. Setup builds the user's unit IDs, sorted with the hero grid's
 * comparer, and selects a hero. HeroSelected then fills in that hero's texts, rank-up cost, piece
 * progress and effects. It also keeps 3D models loaded for a small window of list neighbours and
 * places the selected hero's model at the village hero anchor. Tabs go through SetMenuState, which
 * calls SetSubmenusActive. Exp potions raise a local exp cache and animate the bar; when the
 * animation ends, a coroutine waits for the model and for pending crystal uses, reruns Setup and
 * may show a level-up panel. Update drives the loading spinner and a queue of timed scrolling
 * texts.
 */
using DB;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class menu_HeroCollections : GameMenu
{
	/// <summary>
	/// Values are cast to int and back in SetMenuState, where tab index equals value minus one, so
	/// PROFILE (1) highlights m_Tabs[0] and NONE (0) highlights no tab; reordering these shifts the
	/// tab mapping.
	/// </summary>
	public enum MenuState
    {
		NONE,
		PROFILE,
		STATS,
		SKILLS,
        FRIENDS,
        PETS


	}
	/// <summary>
	/// Reapplied at the end of every HeroSelected, so the open tab survives switching heroes.
	/// </summary>
	private MenuState m_currentMenuState = MenuState.PROFILE;
	public int m_currentSelectedSkillID = -10;

	/// <summary>
	/// Instance of the selected hero's model; destroyed when switching heroes, going back or
	/// closing, and replaced in PlaceModel.
	/// </summary>
	private GameObject m_modelObj;
	[SerializeField] private ZoopAnimation m_LoadingSpinner;

	[SerializeField] private RectTransform m_GyroscopeTouchZone;
	[SerializeField] private GameObject m_PanelMain;
	[SerializeField] private RectTransform selectedHeroAvatar;
	[SerializeField] private RectTransform heroLevelFXAnchor;
	[SerializeField] private subMenu_HeroSkills m_submenu_Skills;     //used for setting info when visible
	[SerializeField] private subMenu_HeroStats m_submenuStats;
	[SerializeField] private Image m_WhiteFlash;
	[SerializeField] private Text m_TxtRankupCurrencyCost;
	[SerializeField] private GameObject m_RankupCurrencyIcon;
	[SerializeField] private menu_ExpItems m_ExpItemMenu;
	[SerializeField] private submenu_Pets m_submenu_Pets;
	[SerializeField] private submenu_PetPreview m_submenu_PetPreview;
    [SerializeField] private menu_HeroFriends m_submenuHeroFriends;

    [SerializeField] private RectTransform[] m_PetSlots = new RectTransform[0];
	[SerializeField] private RectTransform[] itemButtons;
	[SerializeField] private RankStars m_rankStar;
	[SerializeField] private Button m_expButton;

	[SerializeField] private Text txtHeroClass;
	[SerializeField] private Text txtHeroName;
	[SerializeField] private Text txtHeroPieces;
	[SerializeField] private Text txtOvr;
	[SerializeField] private Text txtStory;
	[SerializeField] private Text txtLvl;
	[SerializeField] private Text txtRole;
	[SerializeField] private Text txtRarity;
	[SerializeField] private Text txtProperty;
	[SerializeField] private Text txtRace;
	[SerializeField] private Text txtLevel;
	[SerializeField] private Text txtExp;

	[SerializeField] private GameObject m_frameHero;

	public GameObject m_FxRankupButton;     //turn off and on the fx on the rank up button
	public GameObject m_FxRankupAura;       //turn off and on the fx on the member
	[SerializeField] private Image m_fxExpReady;
	[SerializeField] private Image m_fxExpLocked;
    public GameObject m_PotionGlow;

	public Material[] m_RankupButtonMatList;
	//hero Properties
	[SerializeField] private TooltipButton m_HeroPropertyTooltip;
	[SerializeField] private SpriteSwapper m_heroPropertyImage1;
	[SerializeField] private SpriteSwapper m_heroPropertyImage2;

	private Character m_SelectedUnit;
	/// <summary>
	/// Non-null while the selected hero's model is still awaited; PlaceModel clears it, Update
	/// shows the spinner from it and RankUpSequence waits for it to become null.
	/// </summary>
	private Character m_LoadingUnit = null;
	/// <summary>
	/// Order of this list drives next/previous navigation and the window of units whose models stay
	/// loaded.
	/// </summary>
	private List<int> m_UnitIDList;

	[SerializeField]
	private RewardXPBar m_ExpBar = null;
	[SerializeField]
	private float m_ExpAnimationDuration = 1f;

	/// <summary>
	/// One pending scrolling text; Update counts timeTillFire down and spawns the text when it
	/// reaches zero.
	/// </summary>
	private class TextScrollQueueEvent
	{
		public float timeTillFire;
		public int txtSize;
		public string txt;

		public TextScrollQueueEvent(float timeTillFire, int txtSize, string txt)
		{
			this.timeTillFire = timeTillFire;
			this.txtSize = txtSize;
			this.txt = txt;
		}
	}

	[System.Serializable]
	public class HeroCollectionTab
	{
		public Button m_Button;
		public string m_Name;
		public Image m_Icon;
		public Image m_BG;
		public Text m_Txt;
		public Canvas m_Canvas;
	}
	[SerializeField] private HeroCollectionTab[] m_Tabs;
	[SerializeField] private GameObject m_PetTab;

	[SerializeField] private ProgressBarBehaviour m_RankBar;          //the amount of pieces needed to rank up
	public Button m_ButtonRankup;
	[SerializeField] private GameObject m_LeftHeroButton;
	[SerializeField] private GameObject m_RightHeroButton;
	/// <summary>
	/// Set from canRankUp in HeroSelected; SetMenuState reads it to restore the rank-up effects on
	/// the profile tab, and it enables the rank-up button.
	/// </summary>
	private bool m_SelectedUnitRankUpAvailable;
	private float m_LoadingTimer;

	[SerializeField] private submenu_LevelUp m_submenuLevelUp;
	/// <summary>
	/// Set by the search in HeroSelected and reset to -1 in OnDisable; if the unit is not in the
	/// list the old value stays.
	/// </summary>
	private int m_CurrentUnitIDListIndex;
	/// <summary>
	/// Local exp cache that UseExpPotion advances before the server reports it, so IsAtMaxLevel
	/// sees potion exp at once.
	/// </summary>
	private int m_CurrentUnitExp;
	/// <summary>
	/// Compared against the character's rank on reselection to detect that a rank-up happened since
	/// the last display.
	/// </summary>
	private int m_CurrentUnitRank;
	private int m_CurrentUnitSkillCount;
	private int m_CurrentLvl;

    [SerializeField] private RarityBanner m_RarityBanner;
    [SerializeField] private listItem_HeroPiece m_HeroPiece;

	private List<TextScrollQueueEvent> m_TextScrollQueue = new List<TextScrollQueueEvent>();

	/// <summary>
	/// OnDisable unloads each ID held here and then clears it; Update reads it only to build a
	/// string.
	/// </summary>
	private List<int> m_LoadedUnits = new List<int>();
	/// <summary>
	/// Asset loads still in flight, keyed by unit ID; an entry blocks a second request for the same
	/// unit and lets an out-of-window pass abort it.
	/// </summary>
	private Dictionary<int, AssetBundleLoadAssetOperation> unitIDModelLoadOps =
		new Dictionary<int, AssetBundleLoadAssetOperation>();
	/// <summary>
	/// Loaded model prefabs keyed by unit ID, kept only while the unit is inside the loading
	/// window.
	/// </summary>
	private Dictionary<int, GameObject> unitIDModelPrefabs = new Dictionary<int, GameObject>();
	/// <summary>
	/// Window radius is (5 - 1) / 2 = 2, so the selected unit plus two on each side keep their
	/// models.
	/// </summary>
	private static readonly int MAX_LOADED_UNITS = 5;

	public void SetPanelMainVisible(bool b)
	{
		m_PanelMain.SetActive(b);
	}

	/// <summary>
	/// Returns early while the exp bar animates, crystal uses are pending or the level-up coroutine
	/// runs, so a refresh cannot cut into the exp sequence. A forceSelectUnitID above zero selects
	/// that unit; otherwise the current unit is reselected, and with no current unit nothing is
	/// selected.
	/// </summary>
	public void Setup(bool regenerateIDList = false, int forceSelectUnitID = -10)
	{
		if (m_ExpBar.IsAnimating() || listItem_ExpCrystal.AreUsesPending() || levelUp != null)
		{
			return;
		}

		if (regenerateIDList || m_UnitIDList == null)
		{
			// Rebuilt only when asked or on first use, so new units appear only after a
			// regenerating call.
			m_UnitIDList = new List<int>(BlitzHelper.currentUser.units.Keys);
			m_UnitIDList.Sort((int x, int y) => {
                var characterX = BlitzHelper.currentUser.units[x];
				var characterY = BlitzHelper.currentUser.units[y];
                return menu_HeroGrid.CompareTo(characterX, characterY);
			});
		}

		if (m_currentMenuState != MenuState.PROFILE)
			HideFx();
		VillageManager.Instance.SetBottomVisible(false);
		// While a rank-up request is pending the small loader stays up; RankUpSequence clears the
		// flag and hides it.
		if (!m_WaitingForRankUpResponse)
			Singleton<LoadingManager>.Instance.HideSmallLoad();
		// The units dictionary indexer throws KeyNotFoundException if the ID is not among the
		// user's units.
		if (forceSelectUnitID <= 0 && m_SelectedUnit != null)
			HeroSelected(BlitzHelper.currentUser.units[m_SelectedUnit.unitID]);
		else if (forceSelectUnitID > 0)
			HeroSelected(BlitzHelper.currentUser.units[forceSelectUnitID]);
		// two tutorials can trigger here: the second has to be the hierarchy:
		// Hero Profile
		//   |-> Hero Level Up
		//        |-> Hero Profile Pets Unlocked
		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Profile", delegate
		{
			// Each later tutorial is attempted only inside the completion callback of the one
			// before it, and only when the user's level is strictly above that feature's unlock
			// level.
			if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero level up"))
			{
				DB.StoryDB.DoTutorialStoryIfNotDone("Hero Level Up",delegate
				{
					if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pets"))
						DB.StoryDB.DoTutorialStoryIfNotDone("Hero Profile Pets Unlocked", null);
				});
			
			}
		});
	}

	//for the white aura flash on you get the new guy
	public void StartWhiteFlash()
	{
		// Starts fully opaque white and fades alpha to 0 over 1.2 seconds with DOTween; the image
		// object is left active.
		m_WhiteFlash.gameObject.SetActive(true);
		m_WhiteFlash.color = new Color(1, 1, 1, 1);
		m_WhiteFlash.DOColor(new Color(1, 1, 1, 0), 1.2f);
	}

    public void HeroSelected(Character character)
    {
        // Stopping the coroutine skips its own DisableInputBlocker call, so the blocker is
        // released here instead.
        if (levelUp != null)
        {
            StopCoroutine(levelUp);
            levelUp = null;
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
        }

        NotificationManager.Unnotify(character.unitID,
            NotificationManager.NotificationType.New,
            NotificationManager.NotificationCategory.Hero);

        NotificationHandler.SetAssociatedID(gameObject, NotificationManager.NotificationCategory.Pet,
            character.pet == null ? -1 : character.pet.petID);
        NotificationHandler.SetAssociatedID(gameObject, NotificationManager.NotificationCategory.Awaken,
            character.unitID);

        for (int i = 0; i < m_UnitIDList.Count; ++i)
        {
            if (character.unitID == m_UnitIDList[i])
                m_CurrentUnitIDListIndex = i;
        }

        if (selectedHeroAvatar != null)
            Destroy(selectedHeroAvatar.gameObject);

        // Reselecting the same hero keeps its model and is the only case where a rank increase is
        // detected.
        bool reselectedSameCharacter = false;
        if (m_SelectedUnit != null && m_SelectedUnit.unitID == character.unitID)
            reselectedSameCharacter = true;

        //check if there's a rank up
        m_FxRankupAura.SetActive(false);
        m_FxRankupButton.SetActive(false);
        m_SelectedUnitRankUpAvailable = false;
        m_submenu_PetPreview.Setup(character);

        // Must run before the caches below are overwritten; after m_CurrentUnitRank takes the new
        // rank this comparison could never be true.
        if (reselectedSameCharacter && character.rank > m_CurrentUnitRank)
            StartCoroutine(RankUpSequence(character));
        txtLvl.text = "lvl " + character.level;
        m_ExpBar.ShowExp(character,0);
        m_SelectedUnit = character;
        m_CurrentUnitExp = m_SelectedUnit.exp;
        m_CurrentUnitRank = m_SelectedUnit.rank;
        m_CurrentLvl = m_SelectedUnit.level;
        m_CurrentUnitSkillCount = m_SelectedUnit.skills.Count;

        txtStory.text = character.story;

        txtRarity.text = character.displayRarity != null ? character.displayRarity.ToUpper() : null;
        txtRarity.color = character.rarityColor;
        txtRole.text = character.role;
        txtHeroName.text = (character.displayName == null) ? null : character.displayName.ToUpper();
        txtHeroClass.text = (character.name == null) ? null : character.name.ToUpper();
        m_heroPropertyImage1.gameObject.SetActive(true);
        txtProperty.text = (m_SelectedUnit.affinity != null) ? m_SelectedUnit.affinity : string.Empty;
        m_HeroPropertyTooltip.m_TooltipID = m_SelectedUnit.affinity;
        if (m_SelectedUnit.affinity != null)
        {
            m_heroPropertyImage1.SetSprite(ResourcePaths.PATH_PROPERTY_TYPE_ICONS + m_SelectedUnit.affinityImage);
        }
        else
        {
            m_heroPropertyImage1.gameObject.SetActive(false);
        }

        if (txtRace != null && !string.IsNullOrEmpty(m_SelectedUnit.race))
            txtRace.text = m_SelectedUnit.race;
        // Coin cost is the sum of the currency-type requirements of the current rank's recipe; two
        // currency requirements of 500 and 250 give 750, and the icon and text are shown.
        CraftingDB.cRequirement currentRank = ClassDB.GetRankupItem(character.classID, character.rank);
        List<CraftingDB.cRequirement> requirements = currentRank != null
            ? CraftingDB.GetCraftingRequirement(currentRank.craftingID)
            : null;
        int rankupCoinCost = 0;
        if (requirements != null)
        {
            foreach (var req in requirements)
            {
                if (req.craftingReqType == (int) UserEquipment.ItemType.Currency)
                    rankupCoinCost += req.reqVal;
            }
        }

        m_RankupCurrencyIcon.SetActive(rankupCoinCost > 0);
        m_TxtRankupCurrencyCost.text = rankupCoinCost > 0
            ? rankupCoinCost.ToString()
            : string.Empty;
        // The cost text turns to the out-of-resources colour when the user cannot pay; at a cost
        // of 0 the text is empty.
        m_TxtRankupCurrencyCost.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins,
            rankupCoinCost, false)
            ? Color.white
            : ColorConstants.outOfResources;
        // Progress is held pieces over required pieces: 15 of 20 shows "15 / 20" with a fill of
        // 0.75; holding 30 of 20 passes 1.5 to the bar.
        if (currentRank != null && BlitzHelper.currentUser.items.ContainsKey(currentRank.reqKey))
        {
            txtHeroPieces.text = BlitzHelper.currentUser.items[currentRank.reqKey] + " / " + currentRank.reqVal;
            float pctComplete = (float) BlitzHelper.currentUser.items[currentRank.reqKey] / (float) currentRank.reqVal;
            m_RankBar.SetCurrentFill(pctComplete);
            // Only here do the rank-up aura, the button effect and the availability flag turn on;
            // the max-level tutorial needs the user level above the rank-up unlock.
            if (m_SelectedUnit.canRankUp)
            {
                m_FxRankupAura.SetActive(true);
                m_FxRankupButton.SetActive(true);
                m_SelectedUnitRankUpAvailable = true;

                if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("hero rank up"))
                {
                    DB.StoryDB.DoTutorialStoryIfNotDone("Hero Max Level", null);
                }
            }
        }
        else
        {
            m_RankBar.SetCurrentFill(0);
            // With no matching item the bar is empty and the text reads "0 / N", or "0 / ?" when
            // the rank has no rank-up item.
            txtHeroPieces.text = 0 + " / " + (currentRank != null ? currentRank.reqVal.ToString() : "?");
        }

        m_HeroPiece.Setup(character, 0, false);
        m_RarityBanner.Initialize(character);

        UpdatePower();
        // The model is destroyed only when changing heroes; reselecting keeps it.
        if (m_modelObj != null && !reselectedSameCharacter)
        {
            Destroy(m_modelObj);
            m_modelObj = null;
        }

        // The load pass runs for a new hero, or on reselection when no model exists and this
        // character is not already being loaded.
        if (!reselectedSameCharacter || (m_modelObj == null && m_LoadingUnit != character))
        {
            m_LoadingUnit = character;
            m_LoadingTimer = 0;
            for (int iUnit = 0; iUnit < m_UnitIDList.Count; ++iUnit)
            {
                var unit = BlitzHelper.currentUser.units[m_UnitIDList[iUnit]];
                // Window example: at index 4 units 2 to 6 should be loaded and all others are
                // released; at index 0 only 0 to 2 are kept, since the window does not wrap even
                // though next/previous does.
                int radialDistance = (MAX_LOADED_UNITS - 1) / 2;
                bool shouldBeLoaded = iUnit >= m_CurrentUnitIDListIndex - radialDistance &&
                                      iUnit <= m_CurrentUnitIDListIndex + radialDistance;
                // False while pet info is open, so the hero model is not placed over the pet view.
                bool isCurrentlySelectedUnit = iUnit == m_CurrentUnitIDListIndex && !m_submenu_Pets.petInfo.gameObject.activeSelf;

                int unitID = unit.unitID;
                var existingModelPrefab = unitIDModelPrefabs.ContainsKey(unitID)
                    ? unitIDModelPrefabs[unitID]
                    : null;
                var existingModelLoadOp = unitIDModelLoadOps.ContainsKey(unitID)
                    ? unitIDModelLoadOps[unitID]
                    : null;

                if (shouldBeLoaded)
                {
                    if (existingModelPrefab != null)
                    {
                        if (isCurrentlySelectedUnit)
                        {
                            PlaceModel(existingModelPrefab, unit);
                        }
                    }
                    else
                    {
                        if (existingModelLoadOp == null)
                        {
                            // The callback drops the finished operation, keeps the prefab only if
                            // the menu is still active and back was not pressed, and places it
                            // only if the unit is still the current selection when loading ends,
                            // since the user may have moved on.
                            var loadOp = Singleton<ABM>.Instance.GetPrefabAsync(unit.resourceName,
                                prefab =>
                                {
                                    if (unitIDModelLoadOps.ContainsKey(unitID))
                                        unitIDModelLoadOps.Remove(unitID);
                                    if (prefab != null && gameObject.activeSelf && !m_BackPressed)
                                    {
                                        unitIDModelPrefabs[unitID] = prefab;
                                        var unitForModel = m_CurrentUnitIDListIndex >= 0 && m_CurrentUnitIDListIndex < m_UnitIDList.Count
                                            ? BlitzHelper.currentUser.units[m_UnitIDList[m_CurrentUnitIDListIndex]]
                                            : null;
                                        if (unitID == unitForModel.unitID && !m_submenu_Pets.petInfo.gameObject.activeSelf)
                                        {
                                            if (m_modelObj != null)
                                            {
                                                Destroy(m_modelObj);
                                                m_modelObj = null;
                                            }

                                            PlaceModel(prefab, unitForModel);
                                        }
                                    }
                                }, null, null);

                            // Recording the operation prevents duplicate requests and lets a later
                            // pass abort it.
                            if (loadOp != null)
                                unitIDModelLoadOps[unitID] = loadOp;
                        }
                    }
                }
                else
                {
                    // Leaving the window drops the prefab, unloads its asset bundle, unloads
                    // unused assets and forces a garbage collection.
                    if (existingModelPrefab != null)
                    {
                        unitIDModelPrefabs.Remove(unitID);
                        Singleton<ABM>.Instance.unloadPrefabsAssetBundle(unit.resourceName, true, true, true);
                        Resources.UnloadUnusedAssets();
                        System.GC.Collect(100);
                    }

                    if (existingModelLoadOp != null)
                    {
                        existingModelLoadOp.Abort();
                        unitIDModelLoadOps.Remove(unitID);
                    }


                }
            }
        }

        //check if able to purchase EXP
        CheckAddExpAvailable();

        // Reapplying the current tab makes the open submenu set itself up for the new hero.
        SetMenuState((int) m_currentMenuState);
        m_ButtonRankup.enabled = m_SelectedUnitRankUpAvailable;
        m_ButtonRankup.GetComponent<UIDesaturater>().SetGreyscaled(!m_SelectedUnitRankUpAvailable);
        // Overrides the piece count written above.
        if (m_SelectedUnit.isMaxRank)
            txtHeroPieces.text = "MAX RANK";
    }

    /// <summary>
    /// Waits until no model load is pending, then clears the rank-up wait and hides the loader.
    /// With a model present it plays the rank-up effect 2 units below the anchor, the buff
    /// animation and a small UI effect on the piece text, queues "RANK UP!" at size 52 and
    /// instantiates the rank-up camera animation for the model; with no model it logs an error and
    /// stops.
    /// </summary>
    IEnumerator RankUpSequence(Character character)
    {
        while (m_LoadingUnit != null)
            yield return null;
        m_WaitingForRankUpResponse = false;
        Singleton<LoadingManager>.Instance.HideSmallLoad();

        if (m_modelObj == null)
        {
            Debug.LogError("menu_HeroCollection.RankUpSequence: Rank up sequence failed.");
            yield break;
        }
        Vector3 aPos = VillageManager.Instance.m_HeroModelAnchor.position;
        if (FindObjectOfType<VillageEffects>() != null)
        {
            FindObjectOfType<VillageEffects>().GetComponent<VillageEffects>().InstantiateEffect(VillageEffects.EffectType.rankUp, new Vector3(aPos.x, aPos.y - 2f, aPos.z), Vector3.zero, 5f);
        }
        PlayCharacterBuffAnim();
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.rankUpSmall, txtHeroPieces.rectTransform, Vector3.zero, 5f);
        AddToScrollingTextQueue("RANK UP!", 52);

        GameObject aGo = Instantiate(Resources.Load("VillageAnims/RankupAnim") as GameObject);
        aGo.GetComponent<RankupCameraController>().Setup(m_modelObj, character);
        rankupTutDone = true;
    }

	/// <summary>
	/// Offset is 0 for classes without an X_OFFSETS entry. Screens wider than 1.34 (16:9 is 1.78)
	/// scale both size and offset by 1.12875, while 4:3 (1.333) keeps scale 1; the model is yawed
	/// -30 degrees. On success it replaces m_modelObj, clears m_LoadingUnit, adds drag rotation
	/// limited to the touch zone and tap-triggered animation, and lowers every child particle
	/// renderer's sorting order by 5, inactive ones included.
	/// </summary>
	void PlaceModel(GameObject prefab, Character character)
	{
		int classID = character.classID;
		var position = Vector3.zero;
		if (X_OFFSETS.ContainsKey(character.classID))
			position += Vector3.right * X_OFFSETS[character.classID];

		float scale = 1f;

		float aspectRatio = (float) Screen.width / Screen.height;
		if (aspectRatio > 1.34f)
		{
			scale *= 1.12875f;
			position *= 1.12875f;
		}
		
		GameObject z = MenuModelLoader.SetupPrefab(
			prefab,
			character.classID,
			VillageManager.Instance.m_HeroModelAnchor.transform,
			position,
			Quaternion.Euler(0, -30, 0),
			scale,
			GetComponentInParent<Canvas>().worldCamera,
			gameObject,
			true);

		if (z != null && gameObject != null)
		{
			if (m_modelObj != null)
			{
				Debug.LogError("GWAR GWAR GWAR");
				Destroy(m_modelObj);
			}
			m_modelObj = z;
			m_LoadingUnit = null;
			m_modelObj.AddComponent<Gyroscope>().m_DraggableArea = m_GyroscopeTouchZone;
			var animationTapTriggering = m_modelObj.AddComponent<AnimatorTapTriggering>();
			animationTapTriggering.m_Camera = GetComponentInParent<Canvas>().worldCamera;
			animationTapTriggering.m_ClassID = classID;

			foreach (var particleSystemRenderer in
				m_modelObj.GetComponentsInChildren<ParticleSystemRenderer>(true))
				particleSystemRenderer.sortingOrder -= 5;
		}
	}

	public void SubmenuClosed()
	{
		SetMenuState((int) MenuState.PROFILE);
	}

	#region BUTTONS

	/// <summary>
	/// Blocked when level / 10 (integer division) reaches the rank: at rank 3, level 30 gives 3 and
	/// stays closed, while level 29 gives 2 and opens the exp item menu. The button sound plays
	/// either way.
	/// </summary>
	public void ButtonTemp_Exp()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_SelectedUnit != null && m_SelectedUnit.level/10 >= m_SelectedUnit.rank)
			return;

        m_ExpItemMenu.gameObject.SetActive(true);
        m_ExpItemMenu.Setup(m_SelectedUnit);
	}
	
	/// <summary>
	/// Recomputes the same coin cost as HeroSelected; only if the user can pay does it mark the
	/// wait, show the small loader and send the rank-up request to the server.
	/// </summary>
	public void Button_Rankup()
	{
		CraftingDB.cRequirement currentRank = ClassDB.GetRankupItem(m_SelectedUnit.classID, m_SelectedUnit.rank);
		List<CraftingDB.cRequirement> requirements = currentRank != null ? CraftingDB.GetCraftingRequirement(currentRank.craftingID) : null;
		int rankupCoinCost = 0;
		if (requirements != null)
		{
			foreach (var req in requirements)
			{
				if (req.craftingReqType == (int)UserEquipment.ItemType.Currency)
					rankupCoinCost += req.reqVal;
			}
		}

		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, rankupCoinCost, true))
			return;

		m_WaitingForRankUpResponse = true;
		Singleton<LoadingManager>.Instance.ShowSmallLoad(1f, null, -1f);
		ServerManager.Instance.SendMSG_rankupUnit(m_SelectedUnit.unitID);
	}
	#endregion

	#region pets

	public void Button_petCollection()
	{
        OpenPetCollection();
	}
	#endregion

	public void Button_herodex()
	{
		CloseMenu();
	}


	public void OpenPetCollection()
	{
		m_submenu_Pets.Setup(m_SelectedUnit);
	}
	#region BOTTOM HEROBAR

	public void ButtonNextHero()
	{
		if (IntroTutorialManager.isTutorial)
			return;
		// Wraps past the end, so with 5 units index 4 moves to (4 + 1) mod 5 = 0; the exp item
		// menu is closed first.
		int nextHero = Util.Mod(m_CurrentUnitIDListIndex + 1, m_UnitIDList.Count);
		m_ExpItemMenu.gameObject.SetActive(false);
		HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[nextHero]]);
	}

	public void ButtonPrevHero()
	{
		if (IntroTutorialManager.isTutorial)
			return;
		int prevHero = Util.Mod(m_CurrentUnitIDListIndex - 1, m_UnitIDList.Count);
		m_ExpItemMenu.gameObject.SetActive(false);
		HeroSelected(BlitzHelper.currentUser.units[m_UnitIDList[prevHero]]);
	}
	#endregion

    /// <summary>
    /// Stops late model-load callbacks from storing or placing prefabs after leaving; OnEnable
    /// resets it.
    /// </summary>
    private bool m_BackPressed = false;

    /// <summary>
    /// Hides all submenus, destroys the model and opens the hero grid.
    /// </summary>
    public void BackPressed()
    {
        m_BackPressed = true;
        SetSubmenusActive(MenuState.NONE);
		if (m_modelObj != null)
        {
            Destroy(m_modelObj);
            m_modelObj = null;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        VillageManager.Instance.OpenMenuAsync(VillageManager.MenuType.Menu_HeroGrid);
    }

    public override void OnMenuClose()
    {
        VillageManager.Instance.SetBottomVisible(true);
        SetSubmenusActive(MenuState.NONE);
        if (m_modelObj != null)
        {
            Destroy(m_modelObj);
            m_modelObj = null;
        }
    }

	/// <summary>
	/// Confetti spawns at the anchor, raised by half the capsule height so it sits mid-body;
	/// without a capsule collider under the anchor no effect plays.
	/// </summary>
	public void PlayChangeEffect()
	{
		Vector3 transform = VillageManager.Instance.m_HeroModelAnchor.position;
		CapsuleCollider collider = VillageManager.Instance.m_HeroModelAnchor.GetComponentInChildren<CapsuleCollider>();
		if (collider == null)
		{
			return;
		}
		VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.confetti, new Vector3(transform.x, transform.y + collider.height / 2f, transform.z), Vector3.zero, 5f);
	}
    /// <summary>
    /// Set to true at the end of RankUpSequence.
    /// </summary>
    public bool rankupTutDone;
    /// <summary>
    /// When set, OnDisable does not reopen the hero grid; OnEnable resets it.
    /// </summary>
    public bool m_GoingToStore = false;

    private bool m_WaitingForRankUpResponse = false;

    /// <summary>
    /// Resets the back and store flags and subscribes the exp bar and manager events that OnDisable
    /// removes. It moves the hero anchor to the world point 30 units from the camera at the touch
    /// zone's centre, then restores the anchor's old local y and z, so only local x follows the
    /// touch zone.
    /// </summary>
    void OnEnable()
    {
		m_BackPressed = false;
        m_GoingToStore = false;
        m_frameHero.SetActive(true);

		m_ExpBar.OnLevelUp += LevelUpEvent;
		m_ExpBar.OnExpAnimationComplete += ExpAnimationCompleted;

		// An open exp item menu forces the profile tab (state 1).
		if (m_ExpItemMenu.isActiveAndEnabled)
			SetMenuState(1);
		base.OnEnable();
		Canvas canvas = GetComponentInParent<Canvas>();
		Camera heroCamera = canvas.worldCamera;
		Rect gyroTouchRect = Util.ScreenRectForRectTransform(m_GyroscopeTouchZone);
		Vector3 worldPoint = heroCamera.ScreenToWorldPoint(new Vector3(gyroTouchRect.center.x, gyroTouchRect.center.y, 30));
		
		Vector3 lpos = VillageManager.Instance.m_HeroModelAnchor.transform.localPosition;
		VillageManager.Instance.m_HeroModelAnchor.transform.position = worldPoint;
		lpos.x = VillageManager.Instance.m_HeroModelAnchor.transform.localPosition.x;
		VillageManager.Instance.m_HeroModelAnchor.transform.localPosition = lpos;

		PetManager.OnAnyUpdate += PetsUpdated;
		UnitManager.OnUnitsUpdate += UnitsUpdated;
		CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;
	}

	/// <summary>
	/// Unsubscribes everything OnEnable added, marks no selection with index -1, hides the hero
	/// frame and unloads the bundles listed in m_LoadedUnits. It then reopens the hero grid unless
	/// a tutorial runs, the store is being opened or no VillageManager exists.
	/// </summary>
	void OnDisable()
    {
		PetManager.OnAnyUpdate -= PetsUpdated;
		UnitManager.OnUnitsUpdate -= UnitsUpdated;
		CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;

		m_CurrentUnitIDListIndex = -1;
		m_frameHero.SetActive(false);

		m_ExpBar.OnLevelUp -= LevelUpEvent;
		m_ExpBar.OnExpAnimationComplete -= ExpAnimationCompleted;

		foreach (int unitID in m_LoadedUnits)
			UnloadUnit(unitID);

		m_LoadedUnits.Clear();

		if (!IntroTutorialManager.isTutorial && !m_GoingToStore && VillageManager.Instance != null)
			VillageManager.Instance.OpenMenuAsync<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, delegate(menu_HeroGrid menu) { menu.Setup(); });

		base.OnDisable();
	}

	private void PetsUpdated(List<Pet> petsUpdated, string source)
	{
		UpdatePower();
	}

	private void UnitsUpdated(Character[] chars, string source)
	{
		UpdatePower();
	}

	/// <summary>
	/// Reselects the same hero so cost colours and button states reflect the new balance; being a
	/// reselection, the model is kept.
	/// </summary>
	private void CurrencyUpdated(long crownChange, long coinChange, string source)
	{
		HeroSelected(m_SelectedUnit);
	}


    /// <summary>
    /// Power is rounded to the nearest integer, so 1234.6 shows as 1235.
    /// </summary>
    void UpdatePower()
    {
        if(txtOvr != null && m_SelectedUnit != null)
            txtOvr.text = Mathf.RoundToInt(m_SelectedUnit.displayPower).ToString();
    }

	private static readonly Dictionary<int, float> X_OFFSETS = new Dictionary<int, float>();
    /// <summary>
    /// Handle of the exp-completion coroutine; while non-null, Setup returns early and the hero
    /// navigation buttons are hidden.
    /// </summary>
    Coroutine levelUp;

    /// <summary>
    /// Looks up the character by the ID and unloads its asset bundle by resource name; does nothing
    /// without a bundle manager or a matching character.
    /// </summary>
    void UnloadUnit(int classID)
	{
		var gsChar = GSCharacter.ByClassID(classID);
		if (Singleton<ABM>.Instance != null && gsChar != null)
			Singleton<ABM>.Instance.unloadPrefabsAssetBundle(gsChar.resourceName, true, false, true);
	}

    void HideFx()
    {
        m_FxRankupAura.SetActive(false);
        m_FxRankupButton.SetActive(false);
    }

    void AddToScrollingTextQueue(string txt, int size, float delay = 0)
	{
		// Each entry fires 0.28 seconds after the previous queued count: with two already queued
		// and no delay, the new text fires after 0.56 seconds.
		m_TextScrollQueue.Add(new TextScrollQueueEvent(delay + 0.28f * m_TextScrollQueue.Count, size, txt));
	}

	/// <summary>
	/// Uses the local exp cache, so potions count at once: at rank 2, exp worth level 20 gives 20 /
	/// 10 = 2, which reaches the cap.
	/// </summary>
	bool IsAtMaxLevel()
	{
		if (m_SelectedUnit == null)
			return false;

		var levelAtCurrentExp =
			GSLevelExperience.levelFromExperience(m_SelectedUnit.rarity, m_CurrentUnitExp);
		return (levelAtCurrentExp / 10) >= m_SelectedUnit.rank;
	}

	/// <summary>
	/// Shows the locked overlay when the level cap for the rank is reached, and greys every image
	/// on the exp button when the user has no exp items.
	/// </summary>
	void CheckAddExpAvailable()
	{
		int itemCtr = BlitzHelper.currentUser.GetItemCategoryCount((int)UserEquipment.ItemType.ExpItem);
		m_fxExpLocked.gameObject.SetActive(IsAtMaxLevel());

		if (BlitzHelper.currentUser.GetItemCategoryCount((int)UserEquipment.ItemType.ExpItem) <= 0)
		{
                foreach (Image img in m_expButton.GetComponentsInChildren<Image>())
                    img.color = Color.grey;
        }
        else
		{
        foreach (Image img in m_expButton.GetComponentsInChildren<Image>())
			img.color = Color.white;
		}
	}

	/// <summary>
	/// At most one of the four submenus is active; PROFILE and NONE hide them all.
	/// </summary>
	public void SetSubmenusActive(MenuState activeMenuState)
	{
		m_submenu_Pets.gameObject.SetActive(activeMenuState == MenuState.PETS);
		m_submenuStats.gameObject.SetActive(activeMenuState == MenuState.STATS);
		m_submenu_Skills.gameObject.SetActive(activeMenuState == MenuState.SKILLS);
        m_submenuHeroFriends.gameObject.SetActive(activeMenuState == MenuState.FRIENDS);

    }

    /// <summary>
    /// Does nothing when there is no model or it has no Animator.
    /// </summary>
    void PlayCharacterBuffAnim()
    {
        var animator = m_modelObj != null ? m_modelObj.GetComponentInChildren<Animator>() : null;
        if(animator != null)
            animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
    }
	/// <summary>
	/// Highlights tab m - 1 with its own sorting order 5 and its name label, and dims the others to
	/// 0.3 alpha with a grey background, empty label and reset scale. Each state's submenu is set
	/// up for the selected hero before it is activated, and the tab sound plays only when the state
	/// changes.
	/// </summary>
	public void SetMenuState(int m)
	{
		for (int iTab = 0; iTab < m_Tabs.Length; ++iTab)
		{
			if (iTab == m - 1)
			{
				m_Tabs[iTab].m_Canvas.overrideSorting = true;
				m_Tabs[iTab].m_Canvas.sortingOrder = 5;
				m_Tabs[iTab].m_Icon.color = Color.white;
				m_Tabs[iTab].m_BG.color = Color.white;
				m_Tabs[iTab].m_Txt.color = Color.white;

				m_Tabs[iTab].m_Txt.text = m_Tabs[iTab].m_Name;
			}
			else
			{
				m_Tabs[iTab].m_BG.rectTransform.localScale = new Vector3(1, 1, 1);
				m_Tabs[iTab].m_Canvas.overrideSorting = false;
				m_Tabs[iTab].m_Canvas.sortingOrder = 0;
				m_Tabs[iTab].m_Icon.color = new Color(1, 1, 1, 0.3f);
				m_Tabs[iTab].m_Txt.color = new Color(1, 1, 1, 0.3f);
				m_Tabs[iTab].m_BG.color = new Color(0.6f, 0.6f, 0.6f, 1);

				m_Tabs[iTab].m_Txt.text = string.Empty;
			}
		}

        MenuState newMenuState = (MenuState)m;

        //state specific enables
        if (newMenuState == MenuState.PROFILE)
        {
            CheckAddExpAvailable();	//set up exp button
            if (m_SelectedUnitRankUpAvailable)
            {
                m_FxRankupAura.SetActive(true);
                m_FxRankupButton.SetActive(true);
            }
        }
        else if (newMenuState == MenuState.STATS)
        {
            HideFx();
            m_submenuStats.Setup(m_SelectedUnit);
        }
        else if (newMenuState == MenuState.FRIENDS)
        {
            HideFx();
            m_submenuHeroFriends.Setup(m_SelectedUnit);
        }
        else if (newMenuState == MenuState.SKILLS)
		{
            HideFx();
            m_submenu_Skills.Setup(m_SelectedUnit);
		}
        else if (newMenuState == MenuState.PETS)
        {
            HideFx();
            m_submenu_Pets.Setup(m_SelectedUnit);
        }

        SetSubmenusActive(newMenuState);
        if (newMenuState != m_currentMenuState)
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		m_currentMenuState = newMenuState;
    }

    void Update()
    {
		// Navigation is hidden during any exp animation, pending crystal use or level-up sequence,
		// as these would switch heroes mid-update.
		m_LeftHeroButton.SetActive(!m_ExpBar.IsAnimating() && !listItem_ExpCrystal.AreUsesPending() && levelUp == null);
        m_RightHeroButton.SetActive(!m_ExpBar.IsAnimating() && !listItem_ExpCrystal.AreUsesPending() &&  levelUp == null);

		// The spinner appears only after loading has lasted past the threshold; the timer restarts
		// whenever HeroSelected begins a load.
		if (m_LoadingUnit != null && !m_LoadingSpinner.gameObject.activeSelf)
		{
			m_LoadingTimer += Time.deltaTime;
			if (m_LoadingTimer > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION)
				m_LoadingSpinner.ZoopEvent(true);
		}

		// Hides the spinner once loading ends, but not in the middle of its zoop animation.
		if (m_LoadingUnit == null && m_LoadingSpinner.gameObject.activeSelf && !m_LoadingSpinner.IsZooping())
			m_LoadingSpinner.ZoopEvent(false);

		string s = string.Empty;
		foreach (int classID in m_LoadedUnits)
			s = s + "{" + classID + "," + m_UnitIDList.FindIndex((int x) => BlitzHelper.currentUser.units[x].classID == classID) + "} ";

        //WE MIGHT HAVE A FEW OF THESE - TIMED EVENTS FOR SCROLLING TEXT
        if (m_TextScrollQueue.Count > 0)
        {
            for (int i = 0; i < m_TextScrollQueue.Count; ++i)
            {
                m_TextScrollQueue[i].timeTillFire -= Time.deltaTime;
                if (m_TextScrollQueue[i].timeTillFire <= 0)
                {
                    ScrollingText.SpawnText(m_TextScrollQueue[i].txt, Color.white, m_TextScrollQueue[i].txtSize, 2.2f);
                    // Stepping the index back after removal keeps the entry that shifted into this
                    // slot from being skipped this frame.
                    m_TextScrollQueue.RemoveAt(i);
                    --i;
                }
            }
        }
	}

	/// <summary>
	/// Adds the exp to the local cache and to the character before the server round trip, animates
	/// the bar from the gain, refreshes the exp button and closes the exp item menu when the rank's
	/// level cap is reached.
	/// </summary>
	public void UseExpPotion(int expAmount)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_potion_use");

		PlayChangeEffect();

		// immediately applying this ensures that the effect takes on next profile round trip
		m_CurrentUnitExp += expAmount;
		m_SelectedUnit.exp = m_CurrentUnitExp;
		m_ExpBar.ShowExpGainAnimated(m_SelectedUnit, expAmount);

		CheckAddExpAvailable();

		if (IsAtMaxLevel())
			m_ExpItemMenu.CloseMenu();
	}

	void ExpAnimationCompleted(int startingTotalExp, int endingTotalExp)
	{
		// Kept in levelUp so Setup, navigation and a new HeroSelected can tell that the sequence
		// is running.
		levelUp = StartCoroutine(ExpAnimationCompletedSequence(startingTotalExp));
	}

	/// <summary>
	/// Blocks input until the model exists and all crystal uses are done, showing the small loader
	/// if any are pending. levelUp is cleared before Setup because Setup returns early while it is
	/// set. A level-up panel follows when the starting exp's level is below the current level, e.g.
	/// start exp worth level 9 with the unit now at level 11.
	/// </summary>
	IEnumerator ExpAnimationCompletedSequence(int startingTotalExp)
	{
		Singleton<LoadingManager>.Instance.EnableInputBlocker();
		
		while (m_modelObj == null)
			yield return null;

		if (listItem_ExpCrystal.AreUsesPending())
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);

		while (listItem_ExpCrystal.AreUsesPending())
			yield return null;
        Singleton<LoadingManager>.Instance.HideSmallLoad();

		m_ExpBar.ShowExp(m_SelectedUnit, 0);

		// so that this isn't called over and over during Setup
		levelUp = null;
        Setup();

		yield return new WaitForSeconds(0.2f);

		if (GSLevelExperience.levelFromExperience(m_SelectedUnit.rarity, startingTotalExp) < m_SelectedUnit.level)
		{
			m_submenuLevelUp.ShowLevelUp(m_SelectedUnit, m_modelObj, startingTotalExp, m_SelectedUnit.exp);
			yield return new WaitForSeconds(0.5f);
		}

        Singleton<LoadingManager>.Instance.DisableInputBlocker();

        levelUp = null;
    }

	/// <summary>
	/// Raised by the exp bar during its animation; updates the level label and plays a sound and a
	/// small effect at the level anchor.
	/// </summary>
	void LevelUpEvent(int newLvl)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_xp_flash");

		txtLvl.text = "lvl " + newLvl;
		VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.lvlUpSmall, heroLevelFXAnchor, Vector3.zero, 5f);
	}
}

/*
 * Drives the pre-battle hero selection screen: a scrollable list of the player's units can be
 * tapped or dragged into up to four slot windows, and each filled slot loads that unit's 3D model
 * into its window. One of the SetUp entry points (PvP, PvE mission or challenge event) fills the
 * enemy list and power, resets the slots, builds the unit panels once and restores slots saved on
 * the previous close. LoadUnit and UnLoadUnit keep the slot arrays, the unit panels, the window
 * visuals and the team count in step. Update runs loading spinners, touch-to-drag from windows,
 * the dragged tile and the scroll-edge gradients. OnDisable saves the slots, aborts loads and
 * unloads every cached character bundle.
 */
using Core.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;

public class subMenu_HeroPicker : MonoBehaviour
{
	public static readonly Vector3[] HERO_POSITIONS = new Vector3[]{
		new Vector3(0,-0.9f,30),
		new Vector3(-1.5f,-0.9f,34),
		new Vector3(-3.0f,-0.9f,38),
		new Vector3(-4.5f,-0.9f,42),
		new Vector3(-6.0f,-0.9f,46)
	};

	public Text m_LocationNameText;
	public Text m_MissionNameText;
	public Text m_UnitCountText;
	public Text m_TeamPowerText;
	public Text m_EnemyPowerText;
	public Button m_StartGameButton;

	public Image m_LeftEdgeGradient;
	public Image m_RightEdgeGradient;

	public Image[] m_FriendIcons = new Image[0];

	public float m_CharacterScale = 1.0f;
	public float m_MaxCharacterHeight = 4.0f;

	public MapHeroPanel m_UnitPanelPrefab;
	public ScrollRect m_ScrollRect;
	public MapHeroPanel m_EnemyPanelPrefab;
	public ScrollBox m_EnemyScrollBox;
	public Material m_DesaturateMaterial;

	public Image[] m_OpponentProperties = new Image[0];

	public Color m_EmptyWindowColor = Color.black;

	public SimpleCharacterPortrait m_DraggableUnitTile;

	public Text m_StaminaText;
	public Image m_StaminaImage;

	public GameObject m_TutorialFightGlow;
	
	
	public menu_Map.MapLocation.Mission m_SelectedMission;

	/// <summary>
	/// Maps a lowercased enemy affinity to its icon index in m_OpponentProperties. An affinity
	/// outside these five keys throws when SetUp looks it up.
	/// </summary>
	private static readonly Dictionary<string, int> PROPERTY_INDICES = new Dictionary<string, int>()
	{
		{ "gaea", 0 },
		{ "mirror", 1 },
		{ "elemental", 2 },
		{ "wyld", 3 },
		{ "dark", 4 }
	};
	
	/// <summary>
	/// Panels in display order, highest display power first. Their array index is the unitIndex the
	/// selection and drag callbacks pass around.
	/// </summary>
	private MapHeroPanel[] m_HeroPanels = new MapHeroPanel[0];
	private GameObject[] m_HeroObjects = new GameObject[MAX_SELECTABLE_UNITS];

	/// <summary>
	/// Class IDs whose character bundles are held, in order of last use, oldest first. It holds at
	/// most MAX_LOADED_UNITS entries before LoadUnit evicts one.
	/// </summary>
	private List<int> m_LoadedUnits = new List<int>();

	/// <summary>
	/// Unit ID per slot, used as the key into BlitzHelper.currentUser.units. INVALID_ID marks an
	/// empty slot.
	/// </summary>
	private int[] m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];

	/// <summary>
	/// Per-slot ticket of the latest model load. A load callback whose ticket no longer matches is
	/// stale and discards its model.
	/// </summary>
	private int[] m_LoadingKeys = new int[MAX_SELECTABLE_UNITS];

	/// <summary>
	/// Seconds left before the friendship icons hide. Zero or below means no countdown is running.
	/// </summary>
	private float m_FriendIconTimer = -1.0f;

	/// <summary>
	/// Class IDs of the units now in slots. LoadUnit uses it to avoid evicting a bundle that a slot
	/// still shows.
	/// </summary>
	private List<int> m_SelectedClassIds = new List<int>();
	private static readonly string REMEMBER_SELECTED_UNIT_KEY = "SelectUnitIDInSlot{0}";

	/// <summary>
	/// Panel index of the unit being dragged, or -1 when no drag is in progress.
	/// </summary>
	private int m_DraggingUnitIndex = -1;

	private Vector3 m_InitialTouchPosition = Vector3.zero;

	private MapHeroWindows m_MapHeroWindows;

	/// <summary>
	/// Per-window load flag and load start time, read by Update to show a spinner only for slow
	/// loads.
	/// </summary>
	private bool[] m_WindowsLoading = new bool[0];
	private float[] m_LoadStartTimes = new float[0];

	private int m_NextLoadingKey;

	private bool m_Init;

	private int m_SelectedUnitCount;

	private bool m_InTouch;
	private int m_TouchedWindowIndex;

	private Action fightPressed;
	private Action backPressed;

	public static readonly int INVALID_ID = -1;
	public static readonly int MIN_UNITS = 1;
	public static readonly int MAX_UNITS = 4;
	public static readonly int MAX_SELECTABLE_UNITS = 4;

	private int m_NumWaves = 1;

	private static readonly int MAX_LOADED_UNITS = 4;

	private bool m_IsPvp;

	public bool IsPVPMode() {
		return m_IsPvp;
	}

	private bool tutorialLock = false;
	public bool tutorialSlotDone = false;
	public bool tutorialFightLock = false;
	public bool tutorialFightPressed = false;
	private bool doneAwake = false;

	private void Awake()
	{
		// SetUp may run before Awake, so both check this flag and the setup is done only once.
		if (!doneAwake)
		{
			AwakeSetup();
		}
	}

	private void AwakeSetup()
	{
		m_MapHeroWindows = VillageManager.Instance.m_MapHeroWindows;
		for(int i=0; i < m_SelectedUnits.Length; i++) {
			m_SelectedUnits[i] = INVALID_ID;
			m_LoadingKeys[i] = INVALID_ID;
		}

		for(int i=0; i < m_MapHeroWindows.m_Windows.Length; i++) {
			// The for-loop variable is shared across iterations, so each listener captures its own
			// copy; without it every clear button would act on the last index.
			int idx = i;
			m_MapHeroWindows.m_Windows[idx].m_InfoWindow.SetActive(false);
			m_MapHeroWindows.m_Windows[idx].m_ClearButton.onClick.RemoveAllListeners();
			m_MapHeroWindows.m_Windows[idx].m_ClearButton.onClick.AddListener(()=>ButtonClearSlot(idx));
			m_MapHeroWindows.m_Windows[idx].m_ClearButton.onHold.RemoveAllListeners();
			m_MapHeroWindows.m_Windows[idx].m_ClearButton.onHold.AddListener(()=>OnWindowDrag(idx));

			// Removes any model left in the window from an earlier session.
			foreach(Transform child in m_MapHeroWindows.m_Windows[idx].m_HeroAnchor)
			{			
				Destroy(child.gameObject);
			}			
		}
		m_DraggableUnitTile.gameObject.SetActive(false);
		doneAwake = true;
	}

	public int[] GetSelectedUnits()
	{
		return m_SelectedUnits;
	}

	public void SetTutorialLock()
	{
		tutorialSlotDone = false;
		tutorialLock = true;
		m_StartGameButton.interactable = false;
	}

	public void SetTutorialFightLock()
	{
		tutorialFightLock = true;
		m_StartGameButton.interactable = true;
		m_TutorialFightGlow.gameObject.SetActive(true);
	}

	/// <summary>
	/// The enemies are wrapped as one wave under key 1, so the enemy power multiplier is read for
	/// "waves 1". The fourth slot is never level-locked in this mode.
	/// </summary>
	public void SetUpPvp(List<Character> enemies, Action fightPressed, Action backPressed)
	{
		if (m_TutorialFightGlow)
		{
			m_TutorialFightGlow.gameObject.SetActive(false);
		}
		m_StaminaText.gameObject.SetActive(false);
		m_StaminaImage.gameObject.SetActive(false);
		m_IsPvp = true;
		SetUp(new Dictionary<int, List<Character>>{{1, enemies}}, fightPressed, backPressed);
	}

	public void SetUpPve(menu_Map.MapLocation location, menu_Map.MapLocation.Mission mission, int stamCost, Action fightPressed, Action backPressed)
	{
		if (m_TutorialFightGlow)
		{
			m_TutorialFightGlow.gameObject.SetActive(false);
		}
        m_SelectedMission = mission;

        m_LocationNameText.text = location.m_LocationName.ToUpper();
		m_MissionNameText.text = string.Format("{0} {1}", location.m_LocationName.ToUpper(), mission.m_MissionName.ToUpper());
        m_MissionNameText.text = mission.m_MissionName;

		// Enemies come keyed by wave; SetUp treats the key count as the wave count.
		var enemies = DB.BattleDB.GetBattleEnemies(mission.m_BattleID);
			
		m_StaminaText.text = GameUtil.FormatNumber(stamCost);
		m_StaminaText.gameObject.SetActive(true);
		m_StaminaImage.gameObject.SetActive(true);
		m_IsPvp = false;

		SetUp(enemies, fightPressed, backPressed);
	}
	
	public void SetUpChallengeEventBattle(GSChallengeEventBattle challengeBattle, Action fightPressed, Action backPressed, string useOnlyProperty)
	{
		if (m_TutorialFightGlow)
		{
			m_TutorialFightGlow.gameObject.SetActive(false);
		}

		m_IsPvp = false;
		
		int staminaCost = DB.BattleDB.GetBattleStaminaCost(challengeBattle.battleID);
		m_StaminaText.text = GameUtil.FormatNumber(staminaCost);
		m_StaminaText.gameObject.SetActive(true);
		m_StaminaImage.gameObject.SetActive(true);
		
		Dictionary<int, List<Character>> enemies = DB.BattleDB.GetBattleEnemies(challengeBattle.battleID);
		
		// useOnlyProperty limits the panels to units whose affinity or race equals it. Because
		// InitHeroes runs only while panels are not built, the filter applies only after OnDisable
		// has cleared them.
		SetUp(enemies, fightPressed, backPressed, useOnlyProperty);
	}

	public void SetUp(Dictionary<int,List<Character>> enemies, Action fightPressed, Action backPressed, string useOnlyProperty = null)
	{
		if (!doneAwake)
		{
			AwakeSetup();
		}

		m_EnemyScrollBox.Clear();

		this.fightPressed = fightPressed;
		this.backPressed = backPressed;


		var enemyData = new Dictionary<int, float>();

		// Every affinity icon starts greyed out; only the affinities found among the enemies get
		// their colour back below.
		foreach (Image image in m_OpponentProperties)
		{
			image.material = m_DesaturateMaterial;
		}

		m_NumWaves = enemies.Count;

		foreach (var wave in enemies.Values)
		{
			foreach (var enemy in wave)
			{
				// Only the first enemy of each class is kept, with its display power, so one panel
				// per class is shown however many waves repeat it.
				if (!enemyData.ContainsKey(enemy.classID))
				{
					enemyData.Add(enemy.classID, enemy.displayPower);
				}

				string affinity = enemy.affinity.ToLower();
				int index = PROPERTY_INDICES[affinity];

				m_OpponentProperties[index].material = null;
			}
		}

		foreach (var enemyId in enemyData.Keys)
		{
			MapHeroPanel enemyPanel = (MapHeroPanel)Instantiate(m_EnemyPanelPrefab);
			enemyPanel.SimpleSetUp(enemyId, enemyData[enemyId]);
			m_EnemyScrollBox.AddItem(enemyPanel.GetComponent<RectTransform>());
		}

		foreach(GameObject o in m_HeroObjects)
		{
			if(o != null)
			{
				Destroy(o);
			}
		}

		// Both arrays are sized by the window count, while the slot arrays are sized by
		// MAX_SELECTABLE_UNITS, so there must be no more windows than slots.
		m_WindowsLoading = new bool[m_MapHeroWindows.m_Windows.Length];
		m_LoadStartTimes = new float[m_MapHeroWindows.m_Windows.Length];

		for(int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
		{
			m_WindowsLoading[i] = false;
			m_LoadStartTimes[i] = 0;
			m_SelectedUnits[i] = INVALID_ID;
			UpdateUnitWindowState(i);
		}


		// The property key carries the wave count, e.g. three waves read "enemy team power
		// multiplier waves 3". A zero result is treated as no multiplier.
		float powerMultiplier = GSProperties.ByIdAsFloat("enemy team power multiplier waves " + enemies.Count);
		powerMultiplier = powerMultiplier == 0 ? 1 : powerMultiplier;

		// Each enemy's power is rounded before summing, then the total is scaled and rounded
		// again. For example, powers 100.4 and 200.6 give 100 + 201 = 301; with multiplier 1.2
		// that is 361.2, shown as 361.
		m_EnemyPowerText.text = Mathf.RoundToInt(enemies.Values.Sum(wave => wave.Sum(c => Mathf.RoundToInt(c.displayPower))) * powerMultiplier).ToString();

		InitHeroes(useOnlyProperty);
	}

	public void ButtonFight()
	{
		if(fightPressed != null)
		{
			fightPressed();
		}
	}

	public void ButtonBack()
	{
		if(backPressed != null)
		{
			backPressed();
		}
		// Closing the screen triggers OnDisable, which saves the slots and releases loaded
		// bundles.
		gameObject.SetActive(false);
	}

	public void ButtonClearSlot(int slotIndex)
	{
		// During the fight lock no slot can change; during the slot tutorial only slot 0 can.
		if (tutorialFightLock || (tutorialLock && slotIndex != 0))
			return;
		
		if (m_SelectedUnits[slotIndex] == INVALID_ID)
		{
			return;
		}

		// The slot stores a unit ID, so the matching panel is looked up to know which panel to
		// reveal again.
		int unitIndex = Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == m_SelectedUnits[slotIndex]);

		if(unitIndex == -1)
		{
			Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
			return;
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
		UnLoadUnit(unitIndex, slotIndex, m_SelectedUnits[slotIndex]);
	}


	private void UpdateUnitScrollRect()
	{
		m_ScrollRect.content.GetComponent<UILayout>().ApplyLayout();
		m_ScrollRect.enabled = true;
		// Re-clamps the scroll position because showing or hiding panels changes the content
		// width.
		m_ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.horizontalNormalizedPosition);
	}

	/// <summary>
	/// Redraws one slot window: locked, empty, or tinted by the unit's affinity with its stars and
	/// rounded power.
	/// </summary>
	private void UpdateUnitWindowState(int selectionIndex)
	{
		// Slot index 3 is the fourth slot; outside PvP it stays locked until the player reaches
		// the level unlocking the "fourth slot" feature.
		if(selectionIndex == 3)
		{
			if(!m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
			{
				m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(true);
				m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(true);
				m_MapHeroWindows.m_FourthWindowLockText.text = "Unlocks at\nLevel " + GSLevelUnlock.ByFeature("fourth slot");
				m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = Color.grey;
				m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor",Color.black);
				m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
				m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
				return;
			}
			else
			{
				m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(false);
				m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(false);
			}
		}

		if(m_SelectedUnits[selectionIndex] == INVALID_ID)
		{
			m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = m_EmptyWindowColor;
			m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
			m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
			m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(true);
		}
		else
		{
			// This is the stored unit ID, used as the key into the user's units.
			int unitIndex = m_SelectedUnits[selectionIndex];
			m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = ColorConstants.GetAffinityColor(BlitzHelper.currentUser.units[unitIndex].affinity);
			m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.white);
			m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(true);
			m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
			m_MapHeroWindows.m_Windows[selectionIndex].m_Rank.SetStars(BlitzHelper.currentUser.units[unitIndex].rank);
			m_MapHeroWindows.m_Windows[selectionIndex].m_PowerText.text = Mathf.RoundToInt(BlitzHelper.currentUser.units[unitIndex].displayPower).ToString();
		}

		// After every window update, outside the intro tutorial, the tutorial manager is asked to
		// check its fourth-slot-unlock condition.
		if(IntroTutorialManager.Instance != null && !IntroTutorialManager.isTutorial)
		{
			IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SLOT4UNLOCK);
		}
	}

	/// <summary>
	/// A tap toggles the unit: if it already sits in a slot it is removed, otherwise it goes into
	/// the first empty slot. With every slot full nothing happens.
	/// </summary>
	private void ButtonUnitSelected(int unitIndex)
	{
		if (tutorialFightLock || (tutorialLock && unitIndex != 0))
			return;
		
		int unitID = m_HeroPanels[unitIndex].GetUnitID();
		// The first loop must finish before the second, so a selected unit is removed rather than
		// placed a second time.
		for(int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
		{
			if(m_SelectedUnits[i] == unitID)
			{
				UnLoadUnit(unitIndex, i, unitID);
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
				UpdateUnitScrollRect();
				return;
			}
		}
		for(int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
		{
			if(m_SelectedUnits[i] == INVALID_ID)
			{
				LoadUnit(unitIndex, i, unitID);
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                // play immediately after selected portrait has appeared
	            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
				UpdateUnitScrollRect();
				return;
			}
		}
	}

	private void UnitDroppedEvent()
	{
		// The target slot is the first window whose camera viewport holds the release point; -1
		// means the drop missed every window.
		int slotIndex = Array.FindIndex(m_MapHeroWindows.m_Windows, x => x.m_Camera.pixelRect.Contains(Input.mousePosition));
		
		// Tutorial locks turn a drop onto a forbidden slot into a miss, returning the panel to the
		// list.
		if (tutorialFightLock || (tutorialLock && slotIndex != 0))
			slotIndex = -1;

		if (slotIndex >= 0)
		{
			// Dropping on a filled slot first returns the previous occupant to the list, then the
			// dragged unit takes its place.
			if(m_SelectedUnits[slotIndex] != INVALID_ID)
			{
				int unitIndex = Array.FindIndex(m_HeroPanels, x => m_SelectedUnits[slotIndex] == x.GetUnitID());
				if(unitIndex == -1)
				{
					Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[slotIndex]));
					return;
				}

				UnLoadUnit(unitIndex, slotIndex, m_SelectedUnits[slotIndex]);
			}

			LoadUnit(m_DraggingUnitIndex, slotIndex, m_HeroPanels[m_DraggingUnitIndex].GetUnitID());
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			// play immediately after selected portrait has appeared
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
		}
		else
		{
			m_HeroPanels[m_DraggingUnitIndex].SetSelected(false);
			m_HeroPanels[m_DraggingUnitIndex].gameObject.SetActive(true);
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
		}

		// Animates the drag tile out for both outcomes, after which the drag state is reset.
		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);

		m_DraggingUnitIndex = -1;

		UpdateUnitScrollRect();
	}

	/// <summary>
	/// Hides the source panel and stops list scrolling so the gesture moves the tile rather than
	/// the list. Update is called at once so the tile starts under the finger this frame.
	/// </summary>
	private void UnitDragStartEvent(Character character, int unitIndex)
	{
		m_HeroPanels[unitIndex].SetSelected(true);
		m_HeroPanels[unitIndex].gameObject.SetActive(false);
		m_ScrollRect.enabled = false;
		m_DraggableUnitTile.Initialize(character);
		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);
		m_DraggingUnitIndex = unitIndex;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		Update();
	}

	/// <summary>
	/// Empties a slot and returns its unit to the list. unitIndex is the panel index,
	/// selectionIndex the slot and unitId the key into the user's units.
	/// </summary>
	private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId)
	{
		m_WindowsLoading[selectionIndex] = false;
		// Clearing the loading key makes any load still running for this slot stale, so its
		// callback destroys the model.
		m_LoadingKeys[selectionIndex] = INVALID_ID;
		m_SelectedUnits[selectionIndex] = INVALID_ID;
		Character character = BlitzHelper.currentUser.units[unitId];
		m_SelectedClassIds.Remove(character.classID);

		// Abort assetbundle loading
		List<AssetBundleLoadAssetOperationFull> opList = AssetBundleManager.getInstance("characters").GetAssetsInProgress(character.resourceName);
		foreach (AssetBundleLoadAssetOperationFull op in opList)
		{
			op.Abort();
		}

		m_HeroPanels[unitIndex].SetSelected(false);
		m_HeroPanels[unitIndex].gameObject.SetActive(true);
		if(m_HeroObjects[selectionIndex] != null)
		{
			Destroy(m_HeroObjects[selectionIndex]);
		}
		m_FriendIcons[selectionIndex].gameObject.SetActive(false);

		UpdateUnitWindowState(selectionIndex);
		UpdateCount();
	}

	/// <summary>
	/// Fills a slot and starts the model load. On the locked fourth slot it only returns the panel
	/// to the list.
	/// </summary>
	private void LoadUnit(int unitIndex, int selectionIndex, int unitId)
	{
		if(selectionIndex == 3 && !m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
		{
			m_HeroPanels[unitIndex].SetSelected(false);
			m_HeroPanels[unitIndex].gameObject.SetActive(true);
			return;
		}
		// A fresh, ever-increasing ticket per load; e.g. loading A with ticket 5 then replacing it
		// with B at ticket 6 makes A's late callback see 6 and destroy A's model.
		int loadingKey = m_NextLoadingKey;
		++m_NextLoadingKey;
		m_LoadingKeys[selectionIndex] = loadingKey;
		m_SelectedUnits[selectionIndex] = unitId;
		m_HeroPanels[unitIndex].SetSelected(true);
		m_HeroPanels[unitIndex].gameObject.SetActive(false);
		UpdateUnitWindowState(selectionIndex);
		UpdateCount();

		if(m_HeroObjects != null)
		{
			Destroy(m_HeroObjects[selectionIndex]);
		}

		// When four bundles are held, the oldest class not shown in a slot is unloaded; if every
		// held class is in a slot, index 0 is used. For example [10,20,30,40] with slots showing
		// 20,30,40 evicts 10 before the new class is added.
		if(m_LoadedUnits.Count >= MAX_LOADED_UNITS)
		{
			int unloadIndex = 0;
			for(int i = 0; i < m_LoadedUnits.Count; ++i)
			{
				if(!m_SelectedClassIds.Contains(m_LoadedUnits[i]))
				{
					unloadIndex = i;
					break;
				}
			}
			UnloadUnit(m_LoadedUnits[unloadIndex]);
			m_LoadedUnits.RemoveAt(unloadIndex);
		}

		int classId = BlitzHelper.currentUser.units[unitId].classID;
		// Moving the class to the end marks it as most recently used.
		if(m_LoadedUnits.Contains(classId))
		{
			m_LoadedUnits.Remove(classId);
		}
		m_LoadedUnits.Add(classId);
		m_SelectedClassIds.Add(classId);

		//load 3d model
		m_WindowsLoading[selectionIndex]= true;
		m_LoadStartTimes[selectionIndex] = Time.realtimeSinceStartup;

		MenuModelLoader.Load3DModel(
			classId,
			m_MapHeroWindows.m_Windows[selectionIndex].m_HeroAnchor,
			Vector3.zero,
			Quaternion.Euler(0,150,0),
			2,
			GetComponentInParent<Canvas>().worldCamera,
			this.gameObject,
			(go) => {
				// A stale callback, for a slot since cleared or reloaded, discards its model and
				// leaves the slot's state alone.
				if(m_LoadingKeys[selectionIndex] != loadingKey) {
					Destroy(go);
					return;
				}
				m_WindowsLoading[selectionIndex] = false;
				if(go == null) {
					// A failed load removes the class from the cache list so a later selection
					// loads it again.
					m_LoadedUnits.Remove(classId);
					return;
				}
				m_HeroObjects[selectionIndex] = go;
				m_HeroObjects[selectionIndex].name = "unit3dmodel";

				BattleCharacter bchar = m_HeroObjects[selectionIndex].AddComponent<BattleCharacter>();
				bchar.character = new Character();
				bchar.character.hp = 1;
				bchar.character.classID = classId;
				bchar.isHeroTeam = true;
				BattleChar battleChar = bchar.GetComponentInChildren<BattleChar>();
				// Model height is at least 5.5 units; the model is lowered by that height plus the
				// character's menu offset so it fits the window.
				float bcheight = Mathf.Max(5.5f, battleChar.fixedLowerHeight + battleChar.fixedUpperHeight);

				m_HeroObjects[selectionIndex].transform.localPosition = Vector3.up * (battleChar.verticalMenuOffset - bcheight);
				m_HeroObjects[selectionIndex].transform.localRotation *= Quaternion.Euler(battleChar.menuRotationOffset);

				// Each new model shows, for a second, the friendship level between the new unit
				// and each other unit that already has a model, placed above that unit's collider.
				m_FriendIconTimer = 1.0f;
				for(int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
				{
					m_FriendIcons[i].gameObject.SetActive(false);
					if(m_SelectedUnits[i] != INVALID_ID && m_SelectedUnits[i] != m_SelectedUnits[selectionIndex] && m_HeroObjects[i] != null)
					{
						Collider charCollider = m_HeroObjects[i].GetComponentInChildren<Collider>();
						if(charCollider != null)
						{
							m_FriendIcons[i].transform.position = m_HeroObjects[i].transform.position + Vector3.up * charCollider.bounds.size.y + Vector3.forward * (-2);
						}
						m_FriendIcons[i].GetComponentInChildren<Text>().text = BlitzHelper.currentUser.GetFriendshipLevel(BlitzHelper.currentUser.units[m_SelectedUnits[i]].classID, BlitzHelper.currentUser.units[m_SelectedUnits[selectionIndex]].classID).ToString();
						m_FriendIcons[i].gameObject.SetActive(true);
					}
				}

			}
			
		);
	}

	/// <summary>
	/// Recomputes the count and summed display power of filled slots and enables Start once at
	/// least MIN_UNITS are in. At MAX_UNITS every panel is disabled.
	/// </summary>
	private void UpdateCount()
	{
		float teamPower = 0.0f;
		m_SelectedUnitCount = 0;
		foreach(int unitId in m_SelectedUnits)
		{
			if(unitId != INVALID_ID)
			{
				teamPower += BlitzHelper.currentUser.units[unitId].displayPower;
				++m_SelectedUnitCount;
			}
		}

		m_TeamPowerText.text = Mathf.RoundToInt(teamPower).ToString();
		m_UnitCountText.text = m_SelectedUnitCount + "/" + MAX_UNITS + " HEROES";

		m_ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.horizontalNormalizedPosition);

		foreach(MapHeroPanel mhp in m_HeroPanels)
		{
			mhp.SetDisabled(m_SelectedUnitCount >= MAX_UNITS);
		}

		bool canStart = m_SelectedUnitCount >= MIN_UNITS;
		m_StartGameButton.enabled = canStart;
		m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!canStart);
	}

	private List<Character> shown = null;
	
	/// <summary>
	/// Builds the panels only once per opening; m_Init is cleared by ClearHeroPanels, which
	/// OnDisable calls.
	/// </summary>
	private void InitHeroes(string useOnlyProperty = null)
	{
		if (m_Init) return;

		ClearHeroPanels();

		m_Init = true;
		int count = 0;
		List<Character> characters = new List<Character>();
		{
			shown = BlitzHelper.currentUser.units.Values.ToList();
			if(useOnlyProperty != null) {
				shown = shown.Where(x => x.affinity == useOnlyProperty || x.race == useOnlyProperty).ToList();
			}
			characters.AddRange(shown);
		}
		m_HeroPanels = new MapHeroPanel[shown.Count];
		// Sorted ascending and walked backwards, so panel 0 holds the strongest unit.
		characters.Sort((qcI1, qcI2) => (qcI1.displayPower.CompareTo(qcI2.displayPower)));
		for (int ci = characters.Count - 1; ci >= 0; --ci)
		{
			Character c = characters[ci];
			MapHeroPanel mhp = (MapHeroPanel)Instantiate(m_UnitPanelPrefab);
			mhp.AdvancedSetUp(count, c, this.ButtonUnitSelected, this.UnitDragStartEvent);
			foreach(int slotId in m_SelectedUnits)
			{
				if(slotId == c.unitID)
				{
					mhp.SetSelected(true);
					break;
				}
			}
			m_HeroPanels[count] = mhp;
			mhp.GetComponent<RectTransform>().SetParent(m_ScrollRect.content, false);
			++count;
		}

		// Restores the slots saved in OnDisable. A saved unit that is not in the panel list, e.g.
		// filtered out by useOnlyProperty, is skipped.
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			int rememberedUnitID = PlayerPrefs.GetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), INVALID_ID);
			if(rememberedUnitID == INVALID_ID) {
				continue;
			}
			int uniti = Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == rememberedUnitID);
			if(uniti < 0) {
				continue;
			}

			LoadUnit(uniti, i, rememberedUnitID);
		}

		UpdateCount();
		m_ScrollRect.horizontalNormalizedPosition = 0;
	}

	private void ClearHeroPanels()
	{
		m_Init = false;
		if(m_HeroPanels == null)
		{
			return;
		}
		foreach (MapHeroPanel mhp in m_HeroPanels)
		{
			if(mhp != null)
			{
				Destroy(mhp.gameObject);
			}
		}
		m_HeroPanels = new MapHeroPanel[0];
	}

	/// <summary>
	/// Hides the village top bar and shows the slot windows, which OnDisable hides again.
	/// </summary>
	private void OnEnable()
	{
		VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false);
		if(m_MapHeroWindows != null)
		{
			m_MapHeroWindows.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Releases the character's prefab bundle by class ID; this differs from UnLoadUnit, which
	/// empties a slot.
	/// </summary>
	private void UnloadUnit(int classID)
	{
		GSCharacter character = GSCharacter.ByClassID(classID);
		if(Singleton<ABM>.Instance != null && character != null)
		{
			Singleton<ABM>.Instance.unloadPrefabsAssetBundle(character.resourceName, true, false);
		}
	}

	private void OnDisable()
	{
		// Every slot is saved, empty ones as INVALID_ID, so the next InitHeroes skips them.
		for(int i = 0; i < m_SelectedUnits.Length; i++)
		{
			PlayerPrefs.SetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), m_SelectedUnits[i]);
		}
		ClearHeroPanels();
		foreach(GameObject hero in m_HeroObjects)
		{
			if(hero != null)
			{
				hero.SetActive(false);
			}
		}

		// Aborts pending loads and unloads each cached bundle, so an opening starts with no held
		// characters.
		foreach(int classID in m_LoadedUnits)
		{
			// Abort assetbundle loading
			List<AssetBundleLoadAssetOperationFull> opList = AssetBundleManager.getInstance("characters").GetAssetsInProgress(GSCharacter.ByClassID(classID).resourceName);
			foreach (AssetBundleLoadAssetOperationFull op in opList)
			{
				op.Abort();
			}

			UnloadUnit(classID);
		}
		m_LoadedUnits.Clear();
		m_SelectedClassIds.Clear();
		
		if(m_MapHeroWindows != null)
		{
			m_MapHeroWindows.gameObject.SetActive(false);
		}

		// Dropping the callbacks means a stale Fight or Back press after closing does nothing.
		fightPressed = null;
		backPressed = null;
	}

	/// <summary>
	/// Lifting a unit out of a window empties the slot and turns it into a normal list drag. The
	/// remaining frames of the same touch reach an empty slot and return early.
	/// </summary>
	private void OnWindowDrag(int slotIndex)
	{
		if (tutorialFightLock || (tutorialLock && slotIndex != 0))
			return;
		
		if (m_SelectedUnits[slotIndex] == INVALID_ID)
		{
			return;
		}

		int unitIndex = Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == m_SelectedUnits[slotIndex]);
		
		if(unitIndex == -1)
		{
			Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
			return;
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		// Despite its name this holds the slot's unit ID, the key into the user's units.
		int classId = m_SelectedUnits[slotIndex];
		UnLoadUnit(unitIndex, slotIndex, classId);
		
		Character c = BlitzHelper.currentUser.units[classId];
		
		UnitDragStartEvent(c, unitIndex);
	}

	private void Update() 
	{
		for(int i = 0; i < m_WindowsLoading.Length; ++i)
		{
			// A spinner appears only once a load has run longer than the threshold, so quick loads
			// never flash it.
			if(m_WindowsLoading[i] &&
				!m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf &&
				Time.realtimeSinceStartup - m_LoadStartTimes[i] > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION)
			{
				m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(true, false);
			}

			// The spinner is hidden after loading ends, once any in-progress appear animation has
			// finished.
			if(!m_WindowsLoading[i] &&
				m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf &&
				!m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.IsZooping())
			{
				m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(false);
			}
		}

		// A press inside a window's camera viewport starts a possible drag from that slot.
		if(Input.GetMouseButtonDown(0))
		{
			for(int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
			{
				bool touchInCrop = m_MapHeroWindows.m_Windows[i].m_Camera.pixelRect.Contains(Input.mousePosition);
				if(touchInCrop)
				{
					m_InTouch = true;
					m_TouchedWindowIndex = i;
					m_InitialTouchPosition = Input.mousePosition;
					break;
				}
			}
		}

		if(m_InTouch)
		{
			if(!Input.GetMouseButton(0))
			{
				m_InTouch = false;
			}
			else if(Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f || !m_MapHeroWindows.m_Windows[m_TouchedWindowIndex].m_Camera.pixelRect.Contains(Input.mousePosition))
			{
				OnWindowDrag(m_TouchedWindowIndex);
			}
			
		}

		if(m_DraggingUnitIndex >= 0)
		{
			// Screen position is divided by the canvas scale to get the tile's anchored position.
			m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
			
			if(!Input.GetMouseButton(0))
			{
				UnitDroppedEvent();
			}
		}

		if(m_FriendIconTimer > 0)
		{
			m_FriendIconTimer -= Time.deltaTime;
			if(m_FriendIconTimer <= 0)
			{
				foreach(Image i in m_FriendIcons)
				{
					i.gameObject.SetActive(false);
				}
			}
		}

		if (m_ScrollRect == null)
		{
			m_ScrollRect = GetComponentInChildren<ScrollRect>();
		}

		if (m_ScrollRect != null)
		{
			// When all panels fit, neither edge gradient is shown; otherwise each shows only when
			// more content lies past that edge.
			if (m_ScrollRect.viewport.rect.width > m_ScrollRect.content.rect.width)
			{
				m_LeftEdgeGradient.gameObject.SetActive(false);
				m_RightEdgeGradient.gameObject.SetActive(false);
			}
			else
			{
				m_LeftEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
				m_RightEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.x < 1 - Core.Util.SUPER_LOW_PRECISION_EPSILON);
			}
		}

		// The slot tutorial step counts as done once three slots are filled.
		if (!tutorialSlotDone && m_SelectedUnitCount >= 3)
		{
			tutorialSlotDone = true;
		}
	}
}

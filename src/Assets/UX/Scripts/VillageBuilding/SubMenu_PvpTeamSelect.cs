/*
 * Runs a PvP team-selection screen. The player's owned units appear as panels in a scroll list,
 * sorted by power, and are put into up to four slots by tapping or dragging; the opponent's team,
 * received from the server, is shown alongside. Initialize must run first: it resets the slot
 * arrays, builds the panels through InitHeroes, restores remembered slots from PlayerPrefs through
 * LoadUnit, fills the enemy panels and computes the refresh cost. Each frame, Update turns a press
 * that moves on a filled slot into a drag (OnWindowDrag, then UnitDragStartEvent) and turns the
 * release into UnitDroppedEvent. m_SelectedUnits holds one unit id per slot and is the source from
 * which the slot count, power total and start-button state are recomputed. StartBattle sends the
 * chosen ids as the defense team and asks the server to start a match against the first cached
 * opponent; OnDisable writes the slots back to PlayerPrefs.
 */
using UnityEngine;
using Core;
using Core.Platform;
using Com.Cymetec.BiCore.tracking;
using com.cymetec.bi.core;
using Core.UI;
using AssetBundles;
using ServerObjects;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using com.cymetec.bi.core.util.cache;
using DB;

public class SubMenu_PvpTeamSelect : MonoBehaviour
{
    /// <summary>
    /// Marks an empty slot or loading key. It is also the default read back from PlayerPrefs when
    /// no unit was remembered, and opponent units with this class id are skipped.
    /// </summary>
    public static readonly int INVALID_ID = -1;

    /// <summary>
    /// UpdateCount enables the start button once the selected count reaches MIN_UNITS and disables
    /// every hero panel once it reaches MAX_UNITS.
    /// </summary>
    public static readonly int MIN_UNITS = 1;
    public static readonly int MAX_UNITS = 4;

    /// <summary>
    /// Sizes the per-slot arrays. Slot indexes 0 to 3 address m_SelectedUnits, m_LoadingKeys and
    /// m_HeroObjects, and by position m_PlayerUnits and the ScaleBounce target transforms.
    /// </summary>
    public static readonly int MAX_SELECTABLE_UNITS = 4;
    private static readonly int MAX_LOADED_UNITS = 4;

    /// <summary>
    /// Filled with the slot index, so slot 2 gives the key "SelectUnitIDForPvpInSlot2". OnDisable
    /// writes each slot's unit id under this key and Initialize reads it back.
    /// </summary>
    private static readonly string REMEMBER_SELECTED_UNIT_KEY = "SelectUnitIDForPvpInSlot{0}";


    /// <summary>
    /// Rebuilt by InitHeroes with the highest display power first. A "unitIndex" elsewhere is a
    /// position in this array, not a unit id.
    /// </summary>
    private MapHeroPanel[] m_HeroPanels = new MapHeroPanel[0];
    private GameObject[] m_HeroObjects = new GameObject[MAX_SELECTABLE_UNITS];

    private List<int> m_LoadedUnits = new List<int>();
    private List<int> m_SelectedClassIds = new List<int>();
    /// <summary>
    /// Holds the unit id per slot, with INVALID_ID for an empty slot. Initialize fills every entry
    /// with INVALID_ID before anything is loaded; until then the entries are 0.
    /// </summary>
    private int[] m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
    private int[] m_LoadingKeys = new int[MAX_SELECTABLE_UNITS];

    /// <summary>
    /// Taken from VillageManager in Initialize; UpdateUnitWindowState writes the colors, icons and
    /// texts of its windows.
    /// </summary>
    private MapHeroWindows m_MapHeroWindows;

    public Text m_PlayerName;
    public Text m_PlayerGuild;
    public Text m_PlayerTrophyCount;
    public Text m_PlayerPowerTotal;
    public Text m_PlayerLevel;

    public Text m_FightCost;
    public Text m_NewEnemyCost;

    public Button m_NewEnemyButton;

    public GameObject m_NewEnemyButtonFrame;

    public Text m_OpponentName;
    public Text m_OpponentGuildName;
    public Text m_OpponentTrophyCount;
    public Text m_OpponentPowerTotal;
    public Text m_OppoenentLevel;

    public GameObject m_InYourBrawl;

    public Image m_LeftEdgeGradient;
    public Image m_RightEdgeGradient;

    private int m_NextLoadingKey = 0;

    private bool m_Init = false;
    private int m_SelectedUnitCount = 0;

    /// <summary>
    /// Update counts this down; when it crosses zero every friend icon is hidden. A value of zero
    /// or less means no countdown is running.
    /// </summary>
    private float m_FriendIconTimer = -1f;


    public Button m_StartGameButton;

    /// <summary>
    /// Set when a press lands inside a player slot. Update then watches this touch and turns it
    /// into a drag once it moves far enough or leaves the slot.
    /// </summary>
    private bool m_InTouch = false;
    private int m_TouchedWindowIndex = -1;

    private System.Action fightPressed;
    private System.Action backPressed;

    /// <summary>
    /// When false, UpdateUnitWindowState locks the fourth window below the unlock level.
    /// </summary>
    private bool m_IsPvp;

    public bool IsPVPMode()
    {
        return m_IsPvp;
    }

    /// <summary>
    /// Returns early if the user lacks coins for m_RefreshCost rounded up. Otherwise it blocks
    /// input and this button until the server replies. On success the response replaces the cached
    /// opponents, rebuilds the enemy panels from the first opponent and computes the next refresh
    /// cost.
    /// </summary>
    public void ButtonNewOpponent()
    {
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, Mathf.CeilToInt(m_RefreshCost))) { return; }

        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        m_NewEnemyButton.interactable = false;

        ServerManager.Instance.SendMSG_pvpRefreshOpponents((ServerObj_Response response) =>
        {
            // On a failed or empty reply, input and the button are restored and nothing cached
            // changes.
            if (response == null || !response.success || response.oppData == null)
            {
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                m_NewEnemyButton.interactable = true;
                return;
            }

            // Pets arrive in server form and are replaced in place with Pet.FromServer results
            // before the list is stored in BattleInitData.
            foreach (pvpOppData oppData in response.oppData)
            {
                if (oppData.pets != null)
                {
                    oppData.pets = oppData.pets.Select(pet => Pet.FromServer(pet)).ToList<Pet>();
                }
            }

            BattleInitData.potentialOpponentsData = response.oppData.ToList<pvpOppData>();
            cachedOppData = response.oppData;
            // The button becomes interactable again only when this brawl lookup calls back. The
            // callback also shows the marker when the first opponent is a member of the player's
            // brawl.
            Singleton<BrawlManager>.Instance.GetBrawl((brawl) =>
            {
                m_InYourBrawl.SetActive(brawl.users.Any(x => x.userID == cachedOppData[0].userID));
                m_NewEnemyButton.interactable = true;
            }, false);

            float costExponent = GSProperties.ByIdAsFloat("pvp refresh cost exponent");
            float costMin = GSProperties.ByIdAsFloat("pvp refresh cost min");
            float levelMultiplier = GSProperties.ByIdAsFloat("pvp refresh cost player level multiplier");
            // Cost is ceil((refreshCount^exponent + min) * (1 + (level - 1) * multiplier)). For
            // example, refreshCount 2, exponent 2, min 10, level 5 and multiplier 0.1 give (4 +
            // 10) * 1.4 = 19.6, which rounds up to 20.
            float refreshCost = Mathf.Ceil((Mathf.Pow(response.refreshCount, costExponent) + costMin) * (1f + (BlitzHelper.currentUser.GetLevel() - 1) * levelMultiplier));
            m_RefreshCost = refreshCost;

            int powerTotal = 0;

            enemyUnits = new List<Character>();
            enemyUnits.Clear();

            // Every enemy panel is hidden first, so panels left over from a larger previous team
            // stay hidden.
            for (int j = 0; j < m_EnemyUnits.Length; j++)
            {
                m_EnemyUnits[j].gameObject.SetActive(false);
            }

            // Only the first opponent is shown and fought. Entries that are null, have INVALID_ID
            // as class, or name a class GSCharacter does not know are dropped, so enemyUnits can
            // be shorter than the server's list.
            foreach (pvpUnitObj unitData in cachedOppData[0].units.Values)
            {
                if (unitData != null && unitData.classID != INVALID_ID)
                {
                    GSCharacter gsChar = GSCharacter.ByClassID(unitData.classID);

                    if (gsChar == null)
                    {
                        continue;
                    }

                    // The unit's exp field is what goes into the level argument of
                    // Character.FromCharacter.
                    int level = unitData.exp;

                    Character tempChar = Character.FromCharacter(gsChar, level, unitData.unitID);
                    tempChar.rank = unitData.rank;
                    // The same property multiplier is set on every opponent unit and feeds into
                    // displayPower.
                    tempChar.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");

                    if(unitData.unitKeys != null)
                    {
                        tempChar.unitKeys = unitData.unitKeys;
                    }

                    enemyUnits.Add(tempChar);
                }
            }

            // Panels are filled in order; enemyUnits must not outnumber m_EnemyUnits, or the index
            // goes out of range.
            for (int i = 0; i < enemyUnits.Count; i++)
            {
                m_EnemyUnits[i].gameObject.SetActive(true);
                int power = Mathf.RoundToInt(enemyUnits[i].displayPower);

                m_EnemyUnits[i].SimpleSetUp(enemyUnits[i].classID, power);
                m_EnemyUnits[i].m_HeroPower.text = power.ToString();
                m_EnemyUnits[i].Unselect();

                powerTotal = powerTotal + power;
            }

            // An empty username falls back to a fixed placeholder name.
            if (cachedOppData[0].username != string.Empty)
            {
                m_OpponentName.text = cachedOppData[0].username;
            }
            else
            {
                m_OpponentName.text = "UnknownUser";
            }
            m_OpponentTrophyCount.text = cachedOppData[0].numTrophies.ToString();

            m_OpponentPowerTotal.text = powerTotal.ToString();

            // The label shows the rounded cost, while m_RefreshCost keeps the float used by the
            // coin check.
            m_NewEnemyCost.text = Mathf.RoundToInt(refreshCost).ToString();
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
        });
    }

    /// <summary>
    /// tutorialFightLock blocks every slot, and tutorialLock leaves only slot 0 usable. A tap on a
    /// filled slot that is not highlighted only highlights it. A tap on the highlighted slot
    /// empties it: the empty art is restored, the panels are rebuilt, and the count and power are
    /// recounted.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {
        if (tutorialFightLock || (tutorialLock && slotIndex != 0)) { return; }

        if (m_SelectedUnits[slotIndex] == INVALID_ID)
            return;

        // unitIndex is a position in m_HeroPanels. A value of -1 means the slot holds an id with
        // no owned panel, which is logged and ignored.
        int unitIndex = System.Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == m_SelectedUnits[slotIndex]);

        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        // This is the highlight-only path: every slot is unselected and this one selected, and the
        // slot keeps its unit.
        if (!m_PlayerUnits[slotIndex].m_Selected.activeSelf && m_SelectedUnits[slotIndex] != INVALID_ID)
        {
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].Unselect();
            }
            m_PlayerUnits[slotIndex].Select();
            return;
        }

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

        // Shows this slot's bounce target again, as for an empty slot.
        GetComponent<ScaleBounce>().m_TargetTransforms[slotIndex].gameObject.SetActive(true);
        m_PlayerUnits[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
        m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
        m_PlayerUnits[slotIndex].Unselect();

        m_SelectedUnits[slotIndex] = INVALID_ID;
        m_SelectedUnitCount--;
        // Clearing m_Init lets InitHeroes rebuild the panels. The rebuilt panels mark as selected
        // the ids in m_SelectedUnits, which already has this slot emptied.
        m_Init = false;
        InitHeroes();

        // The count is recomputed from m_SelectedUnits after the decrement above, so it ends up
        // matching the filled slots.
        int powerTotal = 0;
        m_SelectedUnitCount = 0;

        for (int j = 0; j < m_SelectedUnits.Length; j++)
        {
            if (m_SelectedUnits[j] != INVALID_ID)
            {
                int power = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[j]].displayPower);
                powerTotal = powerTotal + power;

                m_SelectedUnitCount++;
            }
        }

        m_PlayerPowerTotal.text = powerTotal.ToString();
    }

    /// <summary>
    /// Empties slot selectionIndex, which was holding unitId, and shows panel unitIndex in the list
    /// again. The count drops only if the slot was filled. The unit's class id is removed from
    /// m_SelectedClassIds. In-progress asset loads for the unit's resource are aborted, and the
    /// slot's hero object is destroyed before the window and counts refresh.
    /// </summary>
    private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_LoadingKeys[selectionIndex] = INVALID_ID;
        if (m_SelectedUnits[selectionIndex] != INVALID_ID)
        {
            m_SelectedUnitCount--;
        }
        m_SelectedUnits[selectionIndex] = INVALID_ID;
        Character character = BlitzHelper.currentUser.units[unitId];
        // List.Remove takes out only the first matching class id, so a second unit of the same
        // class keeps its entry.
        m_SelectedClassIds.Remove(character.classID);
        List<AssetBundleLoadAssetOperationFull> abloops = AssetBundleManager.getInstance("characters").GetAssetsInProgress(character.resourceName);

        foreach (AssetBundleLoadAssetOperationFull abloop in abloops)
        {
            abloop.Abort();
        }

        m_HeroPanels[unitIndex].SetSelected(false);
        m_HeroPanels[unitIndex].gameObject.SetActive(true);

        if (m_HeroObjects[selectionIndex] != null)
        {
            Destroy(m_HeroObjects[selectionIndex]);
        }

        UpdateUnitWindowState(selectionIndex);

        UpdateCount();
    }

    /// <summary>
    /// Slot index 3 is the fourth window. Outside PvP, below the "fourth slot" unlock level, it is
    /// greyed out with the unlock text and the method returns early. Otherwise an empty slot gets
    /// m_EmptyWindowColor and the empty icon, and a filled slot gets its affinity color, rank stars
    /// and rounded power.
    /// </summary>
    private void UpdateUnitWindowState(int selectionIndex)
    {
        if (selectionIndex == 3)
        {
            if (!m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
            {
                m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.text = "Unlocks at\nLevel " + GSLevelUnlock.ByFeature("fourth slot");
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = Color.grey;
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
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

        if (m_SelectedUnits[selectionIndex] == INVALID_ID)
        {
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = m_EmptyWindowColor;
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(true);
        }
        else
        {
            int unitId = m_SelectedUnits[selectionIndex];

            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = ColorConstants.GetAffinityColor(BlitzHelper.currentUser.units[unitId].affinity);
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.white);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(true);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);

            m_MapHeroWindows.m_Windows[selectionIndex].m_Rank.SetStars(BlitzHelper.currentUser.units[unitId].rank, -10);
            m_MapHeroWindows.m_Windows[selectionIndex].m_PowerText.text = Mathf.RoundToInt(BlitzHelper.currentUser.units[unitId].displayPower).ToString();
        }

        // Outside the intro tutorial, every window refresh asks the tutorial manager to check the
        // SLOT4UNLOCK condition.
        if (IntroTutorialManager.Instance != null)
        {
            if (!IntroTutorialManager.isTutorial)
            {
                IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SLOT4UNLOCK);
            }
        }
    }

    /// <summary>
    /// Keeps the scroll position within 0..1 after panels are shown or hidden. With MIN_UNITS 1 and
    /// MAX_UNITS 4, no selected units leaves the start button disabled and greyed, and four
    /// selected units disable every panel.
    /// </summary>
    private void UpdateCount()
    {
        m_ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.horizontalNormalizedPosition);

        foreach (var unit in m_HeroPanels)
        {
            unit.SetDisabled(m_SelectedUnitCount >= MAX_UNITS);
        }

        bool enabled = m_SelectedUnitCount >= MIN_UNITS;
        m_StartGameButton.enabled = enabled;
        m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!enabled);
    }


    /// <summary>
    /// Update calls this when a press on a slot moves past the threshold or leaves the slot. The
    /// same tutorial locks as for tapping apply.
    /// </summary>
    private void OnWindowDrag(int slotIndex)
    {
        if (tutorialFightLock || (tutorialLock && slotIndex != 0)) { return; }

        //Cancel if no unit selected
        if (m_SelectedUnits[slotIndex] == INVALID_ID)
            return;

        //Cancel if the unit selected can't be found (this should never happen)
        int unitIndex = System.Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == m_SelectedUnits[slotIndex]);

        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        //Unload unit in slot
        int unitId = m_SelectedUnits[slotIndex];

        // Selecting the slot first makes ButtonClearSlot take its clearing path instead of the
        // highlight-only path. UnLoadUnit then restores the panel, and the drag starts with the
        // same unit.
        m_PlayerUnits[slotIndex].Select();
        ButtonClearSlot(slotIndex);
        UnLoadUnit(unitIndex, slotIndex, unitId);

        Character unitSelected = BlitzHelper.currentUser.units[unitId];
        UnitDragStartEvent(unitSelected, unitIndex);
    }

    /// <summary>
    /// Also passed to every panel as its drag callback. It hides the dragged panel and disables
    /// scrolling so the drag does not scroll the list. m_DraggingUnitIndex tells Update to move the
    /// tile with the pointer. Update is called at once so the tile is placed in the same frame.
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
    /// Runs once per frame and handles loading spinners, the press-to-drag switch on slots, the
    /// dragged tile, the friend-icon countdown, the edge gradients and the tutorial flag.
    /// </summary>
    private void Update()
    {
        //Dirty windows
        for (int i = 0; i < m_WindowsLoading.Length; i++)
        {
            // A window's spinner appears only after it has been loading longer than the threshold.
            // It is hidden once loading has ended and the spinner is not mid-animation.
            if (m_WindowsLoading[i] && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf && Time.realtimeSinceStartup - m_LoadStartTimes[i] > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION)
            {
                m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(true);
            }
            if (!m_WindowsLoading[i] && m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.IsZooping())
            {
                m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(false);
            }
        }

        // A new press records which player slot it hit and where, and the first slot found wins.
        if (Input.GetMouseButtonDown(0))
        {
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                if (Util.ScreenRectForRectTransform(m_PlayerUnits[i].transform as RectTransform).Contains(Input.mousePosition))
                {
                    m_InTouch = true;
                    m_TouchedWindowIndex = i;

                    m_InitialTouchPosition = Input.mousePosition;
                    break;
                }
            }
        }

        if (m_InTouch)
        {
            if (!Input.GetMouseButton(0))
            {
                m_InTouch = false;
            }
            else
            {
                float currentDist = Vector3.Distance(Input.mousePosition, m_InitialTouchPosition);

                // The drag threshold is 1% of the screen width. On a screen 1080 pixels wide,
                // moving more than 10.8 pixels, or leaving the slot's rectangle, starts the drag.
                if (currentDist > (Screen.width * 0.01f) || !Util.ScreenRectForRectTransform(m_PlayerUnits[m_TouchedWindowIndex].transform as RectTransform).Contains(Input.mousePosition))
                {
                    OnWindowDrag(m_TouchedWindowIndex);
                }
            }
        }



        // While a drag runs, the tile follows the pointer, converted from screen pixels to canvas
        // units by dividing by the canvas scale. Releasing the button drops it.
        if (m_DraggingUnitIndex >= 0)
        {
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());

            if (!Input.GetMouseButton(0))
            {
                UnitDroppedEvent();
            }

            // The dragging state is pushed to every slot each frame, and slots are unselected
            // while a drag runs.
            m_Dragging = true;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }
        else
        {
            m_Dragging = false;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }
        if (m_FriendIconTimer > 0f)
        {
            m_FriendIconTimer -= Time.deltaTime;
            if (m_FriendIconTimer <= 0f)
            {
                foreach (Image defIcons in m_FriendIcons)
                {
                    defIcons.gameObject.SetActive(false);
                }
            }
        }
        // The scroll view is looked up among the children if it was not assigned.
        if (m_ScrollRect == null)
        {
            m_ScrollRect = GetComponentInChildren<ScrollRect>();
        }
        if (m_ScrollRect != null)
        {
            // When the content fits in the viewport, both edge gradients are hidden. Otherwise the
            // left one shows when the list is scrolled away from the start and the right one when
            // it is not at the end, within an epsilon.
            if (m_ScrollRect.viewport.rect.width > m_ScrollRect.content.rect.width)
            {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            }
            else
            {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollRect.normalizedPosition.x < 1 - Util.SUPER_LOW_PRECISION_EPSILON);
            }
        }

        // Latches true once three or more units are selected; nothing here sets it back.
        if(!tutorialSlotDone && m_SelectedUnitCount >= 3)
        {
            tutorialSlotDone = true;
        }
    }

    /// <summary>
    /// Finds the slot and the enemy panel under the pointer; tutorial locks turn the drop into a
    /// miss. A drop on a slot replaces the unit in it through UnLoadUnit and then LoadUnit. A miss
    /// puts the panel back in the list, and a miss on an enemy panel also opens the "PvpEnemies"
    /// tooltip.
    /// </summary>
    private void UnitDroppedEvent()
    {
        int slotIndex = System.Array.FindIndex(m_PlayerUnits, x => Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));
        int potentialEnemyIndex = System.Array.FindIndex(m_EnemyUnits, x => Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));

        if (tutorialFightLock || (tutorialLock && slotIndex != 0)) { slotIndex = -1; }

        //Load the unit
        if (slotIndex >= 0)
        {
            if (m_SelectedUnits[slotIndex] != INVALID_ID)
            {
                int unitIndex = System.Array.FindIndex(m_HeroPanels, x => m_SelectedUnits[slotIndex] == x.GetUnitID());
                if (unitIndex == -1)
                {
                    Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[slotIndex]));
                    return;
                }

                UnLoadUnit(unitIndex, slotIndex, m_SelectedUnits[slotIndex]);
            }

            LoadUnit(m_DraggingUnitIndex, slotIndex, m_HeroPanels[m_DraggingUnitIndex].GetUnitID());
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        {
            m_HeroPanels[m_DraggingUnitIndex].SetSelected(false);
            m_HeroPanels[m_DraggingUnitIndex].gameObject.SetActive(true);
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

            if (potentialEnemyIndex >= 0)
            {
                Tooltip.Get().OpenTooltip("PvpEnemies");
            }
        }

        // Either way the tile hides, the drag index is reset to -1 so Update stops following the
        // pointer, and the list is laid out again.
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
        m_DraggingUnitIndex = -1;
        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Relayout comes first so the clamp uses the new content width. Scrolling, turned off during a
    /// drag, is enabled again.
    /// </summary>
    private void UpdateUnitScrollRect()
    {
        m_ScrollRect.content.GetComponent<UILayout>().ApplyLayout();
        m_ScrollRect.enabled = true;
        m_ScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.horizontalNormalizedPosition);
    }

    /// <summary>
    /// Puts unitId into the slot, then redraws every filled slot and recounts the count and power
    /// from scratch. Ids not found in currentUser.units stay in the slot but are neither drawn nor
    /// counted. For example, slots [12, empty, 7, empty] with powers 100.4 and 250.6 give 100 + 251
    /// = 351 and a count of 2.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_SelectedUnits[selectionIndex] = unitId;
        m_SelectedUnitCount = 0;

        int powerTotal = 0;

        for (int j = 0; j < m_SelectedUnits.Length; j++)
        {
            if (m_SelectedUnits[j] != INVALID_ID && BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[j]))
            {
                GetComponent<ScaleBounce>().m_TargetTransforms[j].gameObject.SetActive(false);

                int power = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[j]].displayPower);

                m_PlayerUnits[j].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                m_PlayerUnits[j].SimpleSetUp(BlitzHelper.currentUser.units[m_SelectedUnits[j]].classID, power);
                m_PlayerUnits[j].m_HeroPower.transform.parent.gameObject.SetActive(true);
                m_PlayerUnits[j].Unselect();
                m_PlayerUnits[j].m_HeroPower.text = power.ToString();

                powerTotal = powerTotal + power;

                m_SelectedUnitCount++;
            }
        }

        m_PlayerPowerTotal.text = powerTotal.ToString();

        // A unit in a slot is hidden from the scroll list.
        m_HeroPanels[unitIndex].SetSelected(true);
        m_HeroPanels[unitIndex].gameObject.SetActive(false);
        
        UpdateUnitWindowState(selectionIndex);
        UpdateCount();

        if (m_HeroObjects != null)
        {
            Destroy(m_HeroObjects[selectionIndex]);
        }
    }




    /// <summary>
    /// Unlike UnLoadUnit, this works by class id and only asks ABM to unload the prefab asset
    /// bundle of that class's resource, when ABM and the class exist.
    /// </summary>
    private void UnloadUnit(int classID)
    {
        GSCharacter gsChar = GSCharacter.ByClassID(classID);

        if (Singleton<ABM>.Instance != null && gsChar != null)
        {
            Singleton<ABM>.Instance.unloadPrefabsAssetBundle(gsChar.resourceName);
        }
    }

    /// <summary>
    /// Destroys every panel object and leaves an empty array. It also clears m_Init, so the next
    /// InitHeroes call builds again.
    /// </summary>
    private void ClearHeroPanels()
    {
        m_Init = false;

        if (m_HeroPanels == null) { return; }

        foreach (MapHeroPanel hero in m_HeroPanels)
        {
            if (hero != null)
            {
                Destroy(hero.gameObject);
            }
        }

        m_HeroPanels = new MapHeroPanel[0];
    }

    public MapHeroPanel m_UnitPanelPrefab;
    public MapHeroPanel[] m_PlayerUnits;
    public MapHeroPanel[] m_EnemyUnits;

    private List<Character> enemyUnits;
    public Image[] m_FriendIcons = new Image[0];

    /// <summary>
    /// Builds the whole screen from a server response whose oppData must contain at least one
    /// opponent, since index 0 is read without a check. The order matters: slots are reset, then
    /// panels are built, then remembered slots are loaded, then the opponent is shown.
    /// </summary>
    public void Initialize(ServerObj_Response opponentData)
    {
        int matchesComplete = 0;

        // Counts the placement-match keys the user holds; the New Enemy button frame shows only
        // when all of them are present.
        for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
            {
                matchesComplete++;
            }
        }
        m_NewEnemyButtonFrame.SetActive(matchesComplete >= PvpDB.s_PlacementMatchkeys.Length);
        m_MapHeroWindows = VillageManager.Instance.m_MapHeroWindows;
        // Slots are emptied before InitHeroes, so no panel starts out marked as selected.
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            m_SelectedUnits[i] = INVALID_ID;
            m_LoadingKeys[i] = INVALID_ID;
        }

        m_DraggableUnitTile.gameObject.SetActive(false);

        VillageManager.Instance.SetTopVisible(true);

        InitHeroes();

        m_PlayerName.text = BlitzHelper.currentUser.GetUsername();
        m_PlayerTrophyCount.text = BlitzHelper.currentUser.pvpTrophies.ToString();
        m_PlayerLevel.text = BlitzHelper.currentUser.GetLevel().ToString();

        int powerTotal = 0;

        // Restores remembered slots. An id that is stored but has no panel, for example a unit no
        // longer owned, is skipped.
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            int rememberedUnitID = PlayerPrefs.GetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i), SubMenu_PvpTeamSelect.INVALID_ID);
            if (rememberedUnitID == SubMenu_PvpTeamSelect.INVALID_ID)
            {
                continue;
            }

            int demoIndex = System.Array.FindIndex(m_HeroPanels, x => x.GetUnitID() == rememberedUnitID);
            if (demoIndex < 0)
            {
                continue;
            }

            LoadUnit(demoIndex, i, rememberedUnitID);
        }

        // Recount pass that also gives each empty slot its empty art. The units[] lookup here
        // relies on every restored id having a panel, which the check above ensures.
        m_SelectedUnitCount = 0;

        for (int j = 0; j < m_SelectedUnits.Length; j++)
        {
            if (m_SelectedUnits[j] != INVALID_ID)
            {
                int power = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[j]].displayPower);
                powerTotal = powerTotal + power;

                m_SelectedUnitCount++;
            }
            else
            {
                m_PlayerUnits[j].m_HeroPower.transform.parent.gameObject.SetActive(false);
                GetComponent<ScaleBounce>().m_TargetTransforms[j].gameObject.SetActive(true);
                m_PlayerUnits[j].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                m_PlayerUnits[j].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
            }
            m_PlayerUnits[j].Unselect();

        }

        m_PlayerPowerTotal.text = powerTotal.ToString();

        float costExponent = GSProperties.ByIdAsFloat("pvp refresh cost exponent");
        float costMin = GSProperties.ByIdAsFloat("pvp refresh cost min");
        float levelMultiplier = GSProperties.ByIdAsFloat("pvp refresh cost player level multiplier");
        // Same cost formula as in ButtonNewOpponent. The ceil result is already whole, so it is
        // shown without further rounding.
        float refreshCost = Mathf.Ceil((Mathf.Pow(opponentData.refreshCount, costExponent) + costMin) * (1f + (BlitzHelper.currentUser.GetLevel() - 1) * levelMultiplier));
        m_RefreshCost = refreshCost;
        m_NewEnemyCost.text = refreshCost.ToString();

        Singleton<LoadingManager>.Instance.DisableInputBlocker();

        cachedOppData = opponentData.oppData;
        enemyUnits = new List<Character>();
        for (int j = 0; j < m_EnemyUnits.Length; j++)
        {
            m_EnemyUnits[j].gameObject.SetActive(false);
        }
        powerTotal = 0;
        foreach (pvpUnitObj unitData in cachedOppData[0].units.Values)
        {
            if (unitData != null && unitData.classID != INVALID_ID)
            {
                GSCharacter gsChar = GSCharacter.ByClassID(unitData.classID);

                if (gsChar == null)
                {
                    continue;
                }

                int level = unitData.exp;

                Character tempChar = Character.FromCharacter(gsChar, level, unitData.unitID);
                tempChar.rank = unitData.rank;
                tempChar.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");

                if (unitData.unitKeys != null)
                {
                    tempChar.unitKeys = unitData.unitKeys;
                }

                enemyUnits.Add(tempChar);
            }
        }
        for (int i = 0; i < enemyUnits.Count; i++)
        {
            m_EnemyUnits[i].gameObject.SetActive(true);
            int power = Mathf.RoundToInt(enemyUnits[i].displayPower);

            m_EnemyUnits[i].SimpleSetUp(enemyUnits[i].classID, power);
            m_EnemyUnits[i].m_HeroPower.text = power.ToString();
            m_EnemyUnits[i].Unselect();

            powerTotal = powerTotal + power;
        }

        if(cachedOppData[0].username != string.Empty)
        {
            m_OpponentName.text = cachedOppData[0].username;
        }
        else
        {
            m_OpponentName.text = "UnknownUser";
        }
        m_OppoenentLevel.text = cachedOppData[0].level.ToString();
        m_OpponentTrophyCount.text = cachedOppData[0].numTrophies.ToString();

        m_OpponentPowerTotal.text = powerTotal.ToString();

        // The brawl marker stays hidden until the brawl lookup reports the opponent as a member.
        m_InYourBrawl.SetActive(false);
        Singleton<BrawlManager>.Instance.GetBrawl((brawl) =>
        {
            m_InYourBrawl.SetActive(brawl.users.Any(x => x.userID == cachedOppData[0].userID));
        }, false);

        m_Init = false;
    }

    /// <summary>
    /// Returns at once while m_Init is true. Units are sorted by displayPower ascending and walked
    /// backwards, so panel 0 is the strongest: powers 50, 300 and 120 give panels 300, 120 and 50.
    /// Units already in a slot get selected panels, and the list scrolls back to the start.
    /// </summary>
    public void InitHeroes()
    {
        if (m_Init) { return; }

        m_Init = true;
        ClearHeroPanels();
        int count = 0;
        m_HeroPanels = new MapHeroPanel[BlitzHelper.currentUser.units.Count];
        List<Character> mapUnits = new List<Character>();
        foreach (Character mapUnit in BlitzHelper.currentUser.units.Values)
        {
            mapUnits.Add(mapUnit);
        }

        mapUnits.Sort((qcI1, qcI2) => qcI1.displayPower.CompareTo(qcI2.displayPower));

        for (int i = mapUnits.Count - 1; i >= 0; i--)
        {
            MapHeroPanel panel = Instantiate<MapHeroPanel>(m_UnitPanelPrefab);
            // Each panel gets its own position in m_HeroPanels as its index, plus the tap and drag
            // callbacks.
            panel.AdvancedSetUp(count, mapUnits[i], ButtonUnitSelected, UnitDragStartEvent);
            foreach (int unitId in m_SelectedUnits)
            {
                if (unitId == mapUnits[i].unitID)
                {
                    panel.SetSelected(true);
                    break;
                }
            }
            m_HeroPanels[count] = panel;

            panel.GetComponent<RectTransform>().SetParent(m_ScrollRect.content, false);
            count++;
        }
        UpdateCount();
        m_ScrollRect.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Saves every slot, INVALID_ID included, so an emptied slot also clears what is remembered for
    /// it.
    /// </summary>
    private void OnDisable()
    {
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            PlayerPrefs.SetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i), m_SelectedUnits[i]);
        }
    }

    public Color m_EmptyWindowColor = Color.black;
    private float m_RefreshCost = 0;
    private ServerObjects.pvpOppData[] cachedOppData;

    private bool m_Dragging;

    /// <summary>
    /// Tap toggle: a unit already in a slot is removed from it; otherwise it goes into the first
    /// empty slot. With every slot full, nothing happens. Under tutorialLock only panel 0 responds.
    /// </summary>
    private void ButtonUnitSelected(int unitIndex)
    {
        if (tutorialFightLock || (tutorialLock && unitIndex != 0)) { return; }

        int unitId = m_HeroPanels[unitIndex].GetUnitID();

        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; i++)
        {
            if (m_SelectedUnits[i] == unitId)
            {
                UnLoadUnit(unitIndex, i, unitId);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();
                return;
            }
        }

        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; i++)
        {
            if (m_SelectedUnits[i] == INVALID_ID)
            {
                LoadUnit(unitIndex, i, unitId);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                UpdateUnitScrollRect();
                return;
            }
        }
    }

    /// <summary>
    /// Set when a start request is sent, so repeated presses do nothing. It is cleared only when
    /// the server replies without a match id.
    /// </summary>
    bool matchStarted = false;

    /// <summary>
    /// Needs at least one filled slot. Ids are gathered in slot order without the empty slots and
    /// sent as the defense team along with their rounded powers. Then a match is requested against
    /// the first cached opponent. A nonzero pvpID starts the battle; zero allows another try.
    /// </summary>
    public void StartBattle()
    {
        if(matchStarted)
        {
            return;
        }

        bool invalidSelection = true;
        
        for (int j = 0; j < m_SelectedUnits.Length; j++)
        {
            if (m_SelectedUnits[j] != INVALID_ID)
            {
                invalidSelection = false;
                break;
            }
        }

        if(invalidSelection)
        {
            return;
        }

        matchStarted = true;


        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        List<int> playerTeamIDs = new List<int>();

        foreach (int selectedUnit in m_SelectedUnits)
        {
            if (selectedUnit == INVALID_ID)
            {
                continue;
            }

            playerTeamIDs.Add(selectedUnit);
        }

        int[] playerTeamPowers = new int[playerTeamIDs.Count];
        int[] defenderIds = new int[playerTeamIDs.Count];

        // playerTeamIDs was created above, so this block always runs.
        if (playerTeamIDs != null)
        {
            //set the attackers
            for (int numUnits = 0; numUnits < playerTeamIDs.Count; numUnits++)
            {
                playerTeamPowers[numUnits] = Mathf.RoundToInt(BlitzHelper.currentUser.units[playerTeamIDs[numUnits]].displayPower);
                defenderIds[numUnits] = playerTeamIDs[numUnits];
            }
            //send pvp defense team update
            ServerManager.Instance.SendMSG_pvpSetPVPDefender(defenderIds, playerTeamPowers);
        }

        //start the battle
        pvpOppData opponent = cachedOppData[0];
        ServerManager.Instance.SendMSG_pvpStartMatch(opponent.userID, respObj =>
        {
            // A zero pvpID means the server did not confirm the match.
            if (respObj.pvpID != 0)
            {
                // An empty enemy list stops the start here, and matchStarted stays set.
                if (enemyUnits == null || enemyUnits.Count <= 0)
                {
                    Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
                    return;
                }

                //SET "TO-BE-BATTLED" TROPHIES/SCORE
                PlayerPrefs.SetInt("lastTrophyCount", BlitzHelper.currentUser.pvpTrophies);
                Singleton<BrawlManager>.Instance.GetBrawl((brawl) =>
                {
                    if (brawl != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
                        PlayerPrefs.SetInt("lastTournyRank", brawl.UserByID(BlitzHelper.currentUser.ID).rank);
                }, false);

                // The battle team is rebuilt from the owned units in the same slot order as the
                // ids sent to the server.
                List<Character> teamIn = new List<Character>();
                foreach (int i in defenderIds)
                {
                    teamIn.Add(BlitzHelper.currentUser.units[i]);
                }

                BattleStart.StartMultBattle(teamIn, enemyUnits, respObj.pvpID, opponent, false);
            }
            else
            {
                matchStarted = false;
            }
        });
    }


    /// <summary>
    /// tutorialLock limits slots and panels to index 0, and tutorialFightLock blocks every slot
    /// action and drop.
    /// </summary>
    private bool tutorialLock;

    public bool tutorialSlotDone;

    public bool tutorialFightLock;
    public bool tutorialFightPressed;

    public ScrollRect m_ScrollRect;

    public SimpleCharacterPortrait m_DraggableUnitTile;
    /// <summary>
    /// -1 means no drag; otherwise it is the m_HeroPanels position of the unit being dragged.
    /// </summary>
    private int m_DraggingUnitIndex = -1;
    private Vector3 m_InitialTouchPosition = Vector3.zero;

    /// <summary>
    /// Update reads these per window to decide when to show or hide the loading spinner.
    /// </summary>
    private bool[] m_WindowsLoading = new bool[0];
    private float[] m_LoadStartTimes = new float[0];
}

/*
 * Runs the victory panel shown after a PVE battle. Setup reads the finished battle
 * (BattleInitData, BattleOverData and the server response), chooses which navigation buttons
 * appear, places a chest in the world and builds reward entries for units, hero pieces, items,
 * pets and currency, all starting transparent or hidden. Nothing animates until the mouse button
 * is pressed: Update polls OpenChest each frame, then counts down a short timer and starts
 * DoAnimSequence once. That coroutine fades and slides the panel in, then runs the player XP,
 * friendship, unit XP and reward reveals strictly one after another. The skip button only shortens
 * each wait to 0.01 seconds, and OnDestroy stops the counting sounds and destroys what Setup
 * created.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Linq;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Setup is the entry point: it fills the lists and targets the coroutines read, and its last step
/// activates this object so that Update can start running.
/// </summary>
public class RewardSequencePVE : MonoBehaviour 
{


    /// <summary>
    /// Setup hides this glow first and turns it back on for the tutorial battle and for a first
    /// clear of the three battles checked by ID.
    /// </summary>
    [SerializeField]
    private GameObject tutorialGlowVillage;
    [SerializeField]
    private GameObject tutorialGlowWorld;
    /// <summary>
    /// Destroyed either when pressed or when the sequence finishes; both places check for null
    /// first, because the other path may already have destroyed it.
    /// </summary>
    [SerializeField]
    private GameObject SkipButton;
	[SerializeField] private Text m_TxtFrienshipTotal;
    [SerializeField] private Text m_TxtXPEarned;
	[SerializeField] private Transform m_UnitRewardArea;
	[SerializeField] private Transform m_ItemRewardArea;
	[SerializeField] private Button m_ReplayButton;
    [SerializeField] private Button m_WorldMapButon;
    [SerializeField] private Button m_NextButton;
    [SerializeField] private Button m_VillageButton;
    [SerializeField] Spine.Unity.SkeletonGraphic m_VictorySpine;
    [SerializeField] private RectTransform m_RectMain;
    
    /// <summary>
    /// Created by Setup only when pvpID is not positive, and destroyed in OnDestroy.
    /// </summary>
    GameObject mChestInstance;

    /// <summary>
    /// One counter runs through the hero piece, item, pet and currency loops, so the cap is shared:
    /// for example 3 hero pieces and 2 items show all 3 pieces and 1 item, and an error reports 5.
    /// </summary>
    private static readonly int MAX_ITEM_REWARDS = 4;

    /// <summary>
    /// Passed to both the hero piece and the generic item Animate calls when rewards are revealed.
    /// </summary>
    public AnimationCurve m_AnimationCurve = new AnimationCurve();
    
    /// <summary>
    /// RewardListItemAnimate animates these entries together first and then excludes them from its
    /// one-by-one pass over the item area.
    /// </summary>
    List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
    public UnityEngine.GameObject mPrefabFXItemReward;
    public UnityEngine.GameObject mPrefabFXHeroPieceReward;
    public UnityEngine.GameObject mPrefabFXHeroPieceRewardIn;
	public UnityEngine.GameObject mPrefabFXNumberCount;
	public UnityEngine.UI.Text mPrefabTxtFriendship;
	/// <summary>
	/// Friendship texts that Setup creates inactive, placed at the position of the matching unit
	/// entry.
	/// </summary>
	List<RectTransform> m_UnitFriendRewards = new List<RectTransform>();
    public GameObject m_ChestPrefab;

    /// <summary>
    /// Latched to true on the first mouse press and never reset, so the chest opens only once.
    /// </summary>
    bool mOpened;

	/// <summary>
	/// Seconds between the chest press and the start of DoAnimSequence; it stays at 0.7 when the
	/// press hits the chest and is halved to 0.35 when the press misses or no chest exists.
	/// </summary>
	float m_RewardsTimer = 0.7f;

	/// <summary>
	/// The panel starts at P1, 886 units below its resting position P2, and DoAnimSequence slides
	/// it up over m_RectMainInTime seconds.
	/// </summary>
	Vector2 m_RectMainP1 = new Vector2(3f, -900f);
           Vector2 m_RectMainP2 = new Vector2(3f, -14f);
           float m_RectMainInTime = 0.4f;



	public Image m_BGCover;
	/// <summary>
	/// Setup saves the cover's colour before making it transparent, and DoAnimSequence fades back
	/// to this saved colour once the panel is in place.
	/// </summary>
	Color m_BGCoverOrigColor = new Color();

	/// <summary>
	/// Each counter ticks from its shown value up to its target; the shown values start at 0 and
	/// Setup does not reset them.
	/// </summary>
	int userXPShown;
	int userXPTarget;
	int friendshipShown;
	int friendshipTarget;

    /// <summary>
    /// Set by the skip button; the coroutines check it before every wait, so setting it
    /// mid-sequence speeds up the steps that remain.
    /// </summary>
    bool skipRewardSequence;

    /// <summary>
    /// Stay at -1 unless Setup finds a following battle; ButtonNext stores them in PlayerPrefs for
    /// the map screens.
    /// </summary>
    int nextZoneIndex = -1;
    int nextBattleIndex = -1;

    DB.BattleDB.BattleZone nextZone;
    DB.BattleDB.BattleDBItem nextBattle;


    /// <summary>
    /// Tracked so that OnDestroy can destroy the entries Setup instantiated.
    /// </summary>
    List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
    List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece>();
    List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
    List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem>();

    BattleManager mManager;
    /// <summary>
    /// Makes sure Update starts DoAnimSequence only once, even though the timer keeps running below
    /// zero.
    /// </summary>
    bool animStarted;


    //dynamic MAIN FUNCTIONS
    //-------------------------


    public void Setup(ServerObjects.ServerObj_Response respObj)
    {
        // May be null; the chest is only created and placed when a BattleManager exists.
        mManager = FindObjectOfType<BattleManager>();

        m_HeroPieceRewardsItems.Clear();
        tutorialGlowVillage.SetActive(false);
        tutorialGlowWorld.SetActive(false);
        nextZone = null;
        nextBattle = null;
        m_NextButton.gameObject.SetActive(false);
        // x counts the zones and y counts the battles visited during the search, and their values
        // at a match are kept for ButtonNext.
        int x = 0;
        int y = 0;
        DB.BattleDB.BattleDBItem battle = DB.BattleDB.s_Battles[BattleInitData.GetBattleID()];
        // The next battle is one whose needKey equals this battle's winKey. The break leaves only
        // the inner loop, so the scan goes on through the remaining zones and a later match
        // replaces an earlier one.
        foreach (DB.BattleDB.BattleZone zone in DB.BattleDB.GetAllBattleZones().Values)
        {
            foreach (DB.BattleDB.BattleDBItem battle2 in DB.BattleDB.GetBattlesInZone(zone.ID, BattleInitData.difficulty))
            {
                if (battle.winKey == battle2.needKey)
                {
                    nextZone = zone;
                    nextBattle = battle2;
                    nextZoneIndex = x;
                    nextBattleIndex = y;
                    m_NextButton.gameObject.SetActive(true);
                    break;
                }
                ++y;
            }
            ++x;
        }
        // A battle that belongs to the current challenge event hides map and replay, and offers
        // Next if a following battle was found, otherwise Village.
        if (ChallengeEvent.currentEvent != null && ChallengeEvent.currentEvent.battles.Any(eventBattle => eventBattle.battleID == BattleInitData.GetBattleID()))
        {
            m_WorldMapButon.gameObject.SetActive(false);
            m_ReplayButton.gameObject.SetActive(false);
            m_VillageButton.gameObject.SetActive(nextZone == null);
            m_NextButton.gameObject.SetActive(nextZone != null);
        }
        else if (BattleInitData.GetBattleID() > 0 && DB.BattleDB.BattleIsLastInZone(BattleInitData.GetBattleID()))
        {
            m_WorldMapButon.gameObject.SetActive(true);
            m_ReplayButton.gameObject.SetActive(false);
            m_VillageButton.gameObject.SetActive(false);
            m_NextButton.gameObject.SetActive(false);
           
        }
        // The tutorial battle overrides the choices above: only the glowing village button
        // remains.
        if (BattleManager.Instance().isTutorialBattle)
        {
            tutorialGlowVillage.SetActive(true);
            // Enable vilage button
            m_VillageButton.gameObject.SetActive(true);
            m_ReplayButton.gameObject.SetActive(false);
            m_NextButton.gameObject.SetActive(false);
            m_WorldMapButon.gameObject.SetActive(false);
        }
        


        // For a battle ID that is not positive, or for PVP, map, replay and next are hidden, and
        // the village button keeps whatever state was set above.
        if (BattleInitData.GetBattleID() <= 0 || BattleInitData.pvpID > 0)
        {
            m_WorldMapButon.gameObject.SetActive(false);
            m_ReplayButton.gameObject.SetActive(false);
            m_NextButton.gameObject.SetActive(false);
        }
		else if (BattleInitData.GetBattleID() == 105 || BattleInitData.GetBattleID() == 106 || BattleInitData.GetBattleID() == 107)
		{
			if (!BattleInitData.battleHasBeenBeatenBefore)
			{
				m_VillageButton.gameObject.SetActive(true);
				tutorialGlowVillage.SetActive(true);
				m_WorldMapButon.gameObject.SetActive(false);
				m_ReplayButton.gameObject.SetActive(false);
				m_NextButton.gameObject.SetActive(false);
			}
		}
        else if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, DB.BattleDB.GetBattleStaminaCost(BattleInitData.GetBattleID()), false))
        {
            m_ReplayButton.interactable = false;
        }

        // The chest is placed at the current enemy controller's position. LookRotation with the
        // negated camera forward turns its forward axis toward the camera.
        if (mManager != null)
        {
            if (BattleInitData.pvpID <= 0)
            {
                mChestInstance = Instantiate(m_ChestPrefab) as GameObject;
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");
            }
            mChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
            mChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
        }


        // The server's XP parts are summed, for example [10, 25] gives a target of 35; a null
        // array leaves the target at 0.
        userXPTarget = 0;
        if (respObj.userExpAdded != null)
        {
            for (int i = 0; i < respObj.userExpAdded.Length; i++)
            {
                userXPTarget += respObj.userExpAdded[i];
            }
        }

		// For each outer key, the gains of every inner class ID are summed, and totalExp sums all
		// of them: {0: {3: 5, 4: 2}} yields {0: 7} and a total of 7.
		Dictionary<int, int> classFriendshipDic = new Dictionary<int, int>();
		int totalExp = 0;
		if (BattleOverData.classFriendshipGained != null){
			foreach( int memberIndex in BattleOverData.classFriendshipGained.Keys)
			{
				foreach(int classID in BattleOverData.classFriendshipGained[memberIndex].Keys)
				{
					totalExp += BattleOverData.classFriendshipGained[memberIndex][classID];
					if(!classFriendshipDic.ContainsKey(memberIndex)){
						classFriendshipDic.Add(memberIndex, BattleOverData.classFriendshipGained[memberIndex][classID]);
					}else{
						classFriendshipDic[memberIndex] += BattleOverData.classFriendshipGained[memberIndex][classID];
					}
				}
			}
		}
		// Friendship exp
		friendshipTarget = totalExp;

        
        // Unit xp 
        if (BattleOverData.unitExpGained == null)
        {
            BattleOverData.unitExpGained = new Dictionary<int, int>();
        }

        foreach (Character ch in BattleInitData.heroes)
        {
            if (!BattleOverData.unitExpGained.ContainsKey(ch.unitID))
            {
                BattleOverData.unitExpGained.Add(ch.unitID, 0);
            }
        }

        // Each row starts from the unit's currently stored exp together with the amount gained,
        // and the entry animates between the two when StartAnim runs.
        foreach (int unitID in BattleOverData.unitExpGained.Keys)
        {
            listItem_RewardUnit unit = listItem_RewardUnit.Instantiate(BlitzHelper.currentUser.units[unitID], BlitzHelper.currentUser.units[unitID].exp, BattleOverData.unitExpGained[unitID]);
            m_RewardUnits.Add(unit);
            unit.transform.SetParent(m_UnitRewardArea, false);

			//Get class friendship exp for unit and added to UnitReward.
			if(classFriendshipDic.ContainsKey(BlitzHelper.currentUser.units[unitID].classID)){
				// Parented to this panel rather than to the unit area, placed at the unit entry's
				// world position and left inactive.
				Text rewardEffect = Instantiate(mPrefabTxtFriendship);
				rewardEffect.transform.SetParent(this.transform);
                rewardEffect.name = "txtEffect";
                rewardEffect.text = "" + classFriendshipDic[BlitzHelper.currentUser.units[unitID].classID];

				rewardEffect.transform.localScale = new Vector3(1f, 1f, 1f);
				rewardEffect.GetComponent<RectTransform>().position = unit.transform.position;
				rewardEffect.gameObject.SetActive(false);
                m_UnitFriendRewards.Add(rewardEffect.GetComponent<RectTransform>());
			}
		}

        int itemCountgained = 0;

        // items and equips

        if (BattleOverData.itemsGained != null)
        {

            // Two passes over the same dictionary: items in category 11 are built as hero pieces
            // and take the first slots, and every other item follows. Counting continues past the
            // cap so the final error reports the full total.
            foreach (int itemID in BattleOverData.itemsGained.Keys)
            {
                var item = DB.ItemDB.GetItem(itemID);
                if (item.category == 11)
                {
                    itemCountgained++;
                    if (itemCountgained > MAX_ITEM_REWARDS)
                    {
                        continue;
                    }
                    listItem_HeroPiece t = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(item.ID), BattleOverData.itemsGained[itemID], true, false);
                    m_RewardHeroPieces.Add(t);
                    m_HeroPieceRewardsItems.Add(t.GetComponent<RectTransform>());
                    t.transform.SetParent(m_ItemRewardArea);
                    continue;
                }
            }
            foreach (int itemID in BattleOverData.itemsGained.Keys)
            {
                var item = DB.ItemDB.GetItem(itemID);
                if (item.category != 11)
                {
                    itemCountgained++;
                    if (itemCountgained > MAX_ITEM_REWARDS)
                    {
                        continue;
                    }
                    listItem_GenericItem t = listItem_GenericItem.InstantiateAsItem(itemID, BattleOverData.itemsGained[itemID], true, false);
                    m_RewardItems.Add(t);
                    t.transform.SetParent(m_ItemRewardArea);
                }
            }
        }

        // Pets and then currency come after items and draw on the same shared counter, so they are
        // the first to be dropped when the cap is reached.
        if (BattleOverData.petsAdded != null)
        {
            foreach (Pet pet in BattleOverData.petsAdded)
            {
                itemCountgained++;
                if (itemCountgained > MAX_ITEM_REWARDS)
                {
                    continue;
                }

                listItem_GenericItem t = listItem_GenericItem.InstantiateAsPet(pet, false);
                t.transform.SetParent(m_ItemRewardArea);
                m_RewardPets.Add(t);
            }
        }
            
        if(BattleOverData.currencyGained != null)
        {
            for (int i = 0; i < BattleOverData.currencyGained.Length; i++)
            {
                ++itemCountgained;
                if (itemCountgained > MAX_ITEM_REWARDS)
                {
                    continue;
                }
                listItem_GenericItem t = listItem_GenericItem.InstantiateAsCurrency(BattleOverData.currencyGained[i].currencyType, BattleOverData.currencyGained[i].amount, true, true, false);
                // Currency is never a hero piece so we don't need to add it to m_HeroPieceRewardsItems
                t.transform.SetParent(m_ItemRewardArea);
            }
        }

        // Logged once, after all reward kinds have been counted.
        if (itemCountgained > MAX_ITEM_REWARDS)
        {
            Debug.LogError(string.Format("RewardsSequencePVE.Setup: Trying to display {0} item rewards, max is {1}", itemCountgained, MAX_ITEM_REWARDS));
        }
        // Prepares the entrance: the cover goes fully transparent while keeping its RGB, the panel
        // drops to P1, and the victory Spine is hidden.
        m_BGCoverOrigColor = m_BGCover.color;
		m_BGCover.color = new Color (m_BGCover.color.r, m_BGCover.color.g, m_BGCover.color.b, 0f);

        m_RectMain.anchoredPosition = m_RectMainP1;
        m_VictorySpine.gameObject.SetActive(false);

        // Each child of the item area becomes transparent until its reveal; a child without
        // UITintable is skipped and stays visible.
        foreach (RectTransform t in m_ItemRewardArea)
        {
            UITintable v = t.GetComponent<UITintable>();
            if (v == null)
            {
                continue;
            }
            v.SetAlpha(0f);
        }
            
        this.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Sets the flag after calling LoadScene; Unity finishes the scene load on a later frame, so
    /// the flag is still set before the next scene reads it.
    /// </summary>
    public void ButtonVillage()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SceneManager.LoadScene("PostBattleClear");
        BattleInitData.returnToVillageHome = true;
    }
  

    /// <summary>
    /// Rebuilds the team from the current heroes and drops, with an error, any unit the user no
    /// longer owns, then restarts the same battle ID.
    /// </summary>
    public void ButtonRepeat()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        var team = new List<Character>(BattleInitData.heroes.Length);
        foreach (Character unit in BattleInitData.heroes)
        {
            if (!BlitzHelper.currentUser.units.ContainsKey(unit.unitID))
            {
                Debug.LogError("RewardSequence.ButtonRestartBattle() Invalid unit id " + unit.unitID);
                continue;
            }
            team.Add(unit);
        }
        BattleStart.StartBattle(BattleInitData.GetBattleID(), team);
    }

    /// <summary>
    /// Does not stop any coroutine; the running and later steps just use 0.01-second waits instead
    /// of their normal ones.
    /// </summary>
    public void ButtonSkipRewardSequence()
    {
        if (SkipButton != null)
        {
            Destroy(SkipButton);
        }
        skipRewardSequence = true;
    }

    public void ButtonMap()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SceneManager.LoadScene("PostBattleClear");
        BattleInitData.returnToVillageHome = false;
    }

    /// <summary>
    /// Only reachable once Setup has found a next battle, because Setup activates this button only
    /// when nextZone is set.
    /// </summary>
    public void ButtonNext()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, nextZoneIndex);
        PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, nextBattleIndex);
        BattleInitData.areaName = nextZone.name;
        BattleInitData.levelName = nextBattle.name;
        BattleStart.StartBattle(nextBattle.ID, new List<Character>(BattleInitData.heroes));
    }

    //Anim progress
    //-------------------------

	//xp animation sequence
	IEnumerator AnimPlayerFriendship()
	{
        string soundName = "ui_victorypanel_playerxp_count_loop";
        // Each tick adds a third of the distance left, rounded up, so the counter takes at most
        // three ticks: a target of 10 steps 4, 8, then 10 after clamping. When the target is not
        // above the shown value, the loop is skipped.
        int incrementAmount = Mathf.CeilToInt( (friendshipTarget - friendshipShown) / 3f);

        // The looping count sound starts before the first tick and is stopped after the last one
        // through the returned handle.
        var playSoundResult = Singleton<AudioManager>.Instance.PlaySound(soundName);

        while (friendshipShown < friendshipTarget)
        {
			friendshipShown += incrementAmount;
			if (friendshipShown > friendshipTarget){
				friendshipShown = friendshipTarget;
			}
			m_TxtFrienshipTotal.text = "+" + friendshipShown;
			// Each tick spawns a number effect at the total text, shifted 20 units left, and
			// destroys it after its computed lifetime.
			GameObject fx = Instantiate(mPrefabFXNumberCount);
			fx.transform.SetParent(this.transform, false);
			fx.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
			fx.transform.position = m_TxtFrienshipTotal.transform.position;
			fx.transform.localPosition = new Vector3(fx.transform.localPosition.x - 20,fx.transform.localPosition.y,fx.transform.localPosition.z);
			Destroy(fx, GameUtil.CalculateEffectLifetime(fx));
            if (!skipRewardSequence)
            {
                yield return new WaitForSeconds(0.16f);
            }
            else
            {
                yield return new WaitForSeconds(0.01f);

            }
        }
        // A null handle means the sound never started, so there is nothing to stop and only an
        // error is logged.
        if (playSoundResult != null)
        {
            Singleton<AudioManager>.Instance.StopSound(playSoundResult);
        }
        else
        {
            Debug.LogError(string.Format("RewardsSequnecePVE.AnimPlayerFriendship: Null play sound result from sound id {0}.", soundName));
        }
		yield return null;
	}

    // Unit experience animations
    IEnumerator AnimUnitXP()
    {
        string soundName = "ui_victorypanel_characterxp_count_loop";

        var playSoundResult = Singleton<AudioManager>.Instance.PlaySound(soundName);

        // All unit bars start at once, and the coroutine waits one base bar duration in total
        // rather than once per unit.
        foreach (RectTransform t in m_UnitRewardArea)
        {
            t.GetComponent<listItem_RewardUnit>().StartAnim();
        }
        if (!skipRewardSequence)
        {
            yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
        }
        else
        {
            yield return new WaitForSeconds(0.01f);
        }
        if (playSoundResult != null)
        {
            Singleton<AudioManager>.Instance.StopSound(playSoundResult);
        }
        else
        {
            Debug.LogError(string.Format("RewardsSequnecePVE.AnimUnitXP: Null play sound result from sound id {0}.", soundName));
        }
    }

    IEnumerator AnimPlayerXP()
    {
        string soundName = "ui_victorypanel_playerxp_count_loop";
        // Uses the same third-of-remaining step and clamp as the friendship counter, with the same
        // loop sound.
        int incrementAmount = Mathf.CeilToInt((userXPTarget - userXPShown) / 3f);

        var playSoundResult = Singleton<AudioManager>.Instance.PlaySound(soundName);
        while (userXPShown < userXPTarget)
        {
            userXPShown += incrementAmount;
            if (userXPShown > userXPTarget)
            {
                userXPShown = userXPTarget;
            }
            m_TxtXPEarned.text = "+" + userXPShown;
			GameObject fx = Instantiate(mPrefabFXNumberCount);
			fx.transform.SetParent(this.transform, false);
			fx.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
            fx.transform.position = m_TxtXPEarned.transform.position;
			fx.transform.localPosition = new Vector3(fx.transform.localPosition.x - 20,fx.transform.localPosition.y,fx.transform.localPosition.z);
            Destroy(fx, GameUtil.CalculateEffectLifetime(fx));

            if (!skipRewardSequence)
            {
                yield return new WaitForSeconds(0.16f);
            }
            else
            {
                yield return new WaitForSeconds(0.01f);

            }
        }
        if (playSoundResult != null)
        {
            Singleton<AudioManager>.Instance.StopSound(playSoundResult);
        }
        else
        {
            Debug.LogError(string.Format("RewardsSequnecePVE.AnimPlayerXP: Null play sound result from sound id {0}.", soundName));
        }
		yield return null;
    }



    // main animations sequence

    IEnumerator DoAnimSequence()
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_appear");

        // The cover fades to white over 0.3 seconds, and the following wait of the same length
        // lets the fade finish before the panel moves.
        m_BGCover.DOColor(Color.white, 0.3f);
        yield return new WaitForSeconds(0.3f);
        // The tween's OnComplete clears this flag, and the loop yields frame by frame until it
        // does, so the Spine intro starts only after the panel has arrived.
        bool t = true;
        m_RectMain.DOAnchorPos(m_RectMainP2, m_RectMainInTime).OnComplete(() => { 
            m_VictorySpine.gameObject.SetActive(true);
             m_VictorySpine.AnimationState.SetAnimation(0, "In", false);
            t = false;
        });
        
        while (t)
            yield return null;

        // The cover fades back to the colour saved in Setup, and track 0 switches to the repeating
        // Loop animation.
        m_BGCover.DOColor(m_BGCoverOrigColor, .5f);
        m_VictorySpine.AnimationState.SetAnimation(0, "Loop", true);

        // Each counter coroutine is awaited in turn, so player XP, friendship, unit XP and item
        // reveals never overlap.
        yield return StartCoroutine(AnimPlayerXP());
		yield return StartCoroutine(AnimPlayerFriendship());
        yield return StartCoroutine(AnimUnitXP());

        // list item animation progress
		yield return StartCoroutine(RewardListItemAnimate());
        // Once the sequence has finished, the skip button no longer has anything to skip.
        if (SkipButton != null)
        {
            Destroy(SkipButton);
        }
        yield return null;
    }
	/// <summary>
	/// All hero pieces zoom in together with one sound, followed by a single wait that runs even
	/// when there are none. Every other child then animates in turn. The per-child wait sits
	/// outside the check, so hero piece children also cost one wait each.
	/// </summary>
	IEnumerator RewardListItemAnimate()
    {
    	//size up animation to hero piece grant
        if (m_HeroPieceRewardsItems != null && m_HeroPieceRewardsItems.Count > 0)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
            for (int i = 0; i < m_HeroPieceRewardsItems.Count; ++i)
            {

                listItem_HeroPiece.Animate(m_HeroPieceRewardsItems[i], m_AnimationCurve);            
            }
        }
        if (!skipRewardSequence)
        {
            yield return new WaitForSeconds(listItem_HeroPiece.ANIMATION_WAIT_TIME);
        }
        else
        {
            yield return new WaitForSeconds(0.01f);
        }


		foreach (RectTransform t in m_ItemRewardArea)
        {
            if (!m_HeroPieceRewardsItems.Contains(t.GetComponent<RectTransform>()))
            {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
                listItem_GenericItem.Animate(t, m_AnimationCurve);
            }
            if (!skipRewardSequence)
            {
                yield return new WaitForSeconds(listItem_GenericItem.ANIMATION_WAIT_TIME);
            }
            else
            {
                yield return new WaitForSeconds(0.01f);
            }
        }
        yield return null;
    }



    //End of main animation sequence




    private void OnDestroy()
    {
        // Stops both counting loops in case the panel is destroyed mid-sequence. The AudioManager
        // is checked first because it may already be gone during teardown.
        if (Singleton<AudioManager>.Instance != null)
        {
            Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop", .1f);
            Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop", .1f);
        }
		// all these "Destroy"  for using by dynamically instanitate prefab in scene
        foreach (listItem_RewardUnit unit in m_RewardUnits)
        {
            Destroy(unit);
        }
        m_RewardUnits.Clear();
        foreach (listItem_HeroPiece unit in m_RewardHeroPieces)
        {
            Destroy(unit);
        }
        m_RewardHeroPieces.Clear();

        foreach (listItem_GenericItem item in m_RewardItems)
        {
            Destroy(item);
        }
        foreach (listItem_GenericItem item in m_RewardPets)
        {
            Destroy(item);
        }

        m_RewardItems.Clear();
        
        m_VictorySpine.Clear();
        if (mChestInstance != null)
            Destroy(mChestInstance);
    }

    /// <summary>
    /// Returns true on every frame from the first press onward. The press counts as a hit on the
    /// chest when its screen distance from the mesh centre is smaller than the screen distance
    /// between that centre and a point 1.5 bounds-extent lengths above it. A hit sets "death" on
    /// every animator and returns before the timer is halved.
    /// </summary>
    bool OpenChest()
    {
        
        if (!mOpened && Input.GetMouseButton(0))
        {
            mOpened = true;
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");
            if (mChestInstance != null)
            {
                SkinnedMeshRenderer mesh = mChestInstance.GetComponentInChildren<SkinnedMeshRenderer>();
                Vector3 sp = Camera.main.WorldToScreenPoint(mesh.bounds.center);
                Vector3 sp2 = Camera.main.WorldToScreenPoint(mesh.bounds.center + 1.5f * mesh.bounds.extents.magnitude * Vector3.up);

                // hit chest mesh
                if (Core.Util.SqrDistance(Input.mousePosition, sp) < Core.Util.SqrDistance(sp2, sp))
                {
                    Animator[] animators = mChestInstance.GetComponentsInChildren<Animator>();
                    foreach (Animator anim in animators)
                    {
                        if (anim != null)
                        {
                            anim.SetBool("death", true);
                        }
                    }
                    return true;
                }
            }
            m_RewardsTimer *= 0.5f;
            return true;
        }
        return mOpened;
    }

    /// <summary>
    /// Does nothing until the chest has been opened, then counts the timer down and starts the
    /// animation sequence once.
    /// </summary>
    void Update()
    {
        if (OpenChest() == false)
            return;

        m_RewardsTimer -= Time.deltaTime;
        if (m_RewardsTimer <= 0f && !animStarted)
        {
            animStarted = true;
            StartCoroutine(DoAnimSequence());
        }
    }

}

/*
 * Shows one challenge event: a checkpoint per battle, a bar of beaten battles, a countdown and the
 * energy cost of the next battle. Setup rebuilds the checkpoints and picks the first unbeaten
 * battle as the one Fight starts. If a checkpoint is beaten but not collected, Setup blocks input
 * and runs RewardSequence, which animates the last step of the bar and opens that checkpoint's
 * tooltip. Collecting goes through TooltipTapped, which asks the server for the rewards, shows
 * them and refreshes the checkpoint. FightPressed swaps the window for the hero picker, and
 * ButtonStartBattle fills BattleInitData and starts the chosen battle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DB;
using UnityEngine;
using UnityEngine.UI;
using static DB.BattleDB;

public class menu_EventChallenge : GameMenu
{
    public Text title, timer, aboveFight, progress, energyCost, allBattlesComplete;
    public GameObject checkpointPrefab, window, darkBG;
    public Transform checkpointParent;
    public RectTransform barFilled;
    public SpriteSwapper background;
    public Button fight;
    public EventChallengeTooltip tooltip;
    public subMenu_HeroPicker heroPicker;

    /// <summary>
    /// int.MaxValue makes the first UpdateTimer always write the text; a cost of -1 means no
    /// unbeaten battle has been found yet.
    /// </summary>
    private int lastSecsRemaining = int.MaxValue, currentEnergyCost = -1;

    private bool lastCouldAfford;

    /// <summary>
    /// Stays null when every listed battle is beaten or missing from BattleDB.
    /// </summary>
    private GSChallengeEventBattle currentChallengeBattle;
    /// <summary>
    /// First checkpoint that is beaten but not collected; while it is set, tapping any other
    /// checkpoint collects this one instead.
    /// </summary>
    private listItem_EventChallengeCheckpoint checkpointToCollect;

    private ChallengeEvent challengeEvent;

    public void Setup(ChallengeEvent challengeEvent)
    {
        window.SetActive(true);
        heroPicker.gameObject.SetActive(false);

        this.challengeEvent = challengeEvent;
        this.challengeEvent.MarkSeen();

        title.text = challengeEvent.title.ToUpper();
        aboveFight.text = challengeEvent.aboveFightText;
        tooltip.gameObject.SetActive(false);
        tooltip.transform.SetParent(this.transform);
        foreach (Transform child in checkpointParent)
        {
            // Destroy takes effect at the end of the frame, so the old checkpoints are gone before
            // the next frame draws.
            Destroy(child.gameObject);
        }

        int battlesBeaten = 0;
        bool ready = false;
        checkpointToCollect = null;
        currentChallengeBattle = null;
        currentEnergyCost = -1;
        foreach (GSChallengeEventBattle battle in challengeEvent.battles)
        {
            GameObject instance = Instantiate(checkpointPrefab);
            instance.transform.SetParent(checkpointParent);
            instance.transform.localScale = Vector3.one;
            Vector3 pos = instance.transform.localPosition;
            // Zeroing z keeps the new checkpoint in the canvas plane.
            pos.z = 0;
            instance.transform.localPosition = pos;

            listItem_EventChallengeCheckpoint checkpoint = instance.GetComponent<listItem_EventChallengeCheckpoint>();
            checkpoint.Setup(battle, CheckpointTapped);
            // ready only ever turns on, so checkpointToCollect ends up as the first beaten,
            // uncollected checkpoint.
            ready |= (checkpoint.beaten && !checkpoint.collected);
            if (ready && checkpointToCollect == null) checkpointToCollect = checkpoint;

            // A battle missing from BattleDB is only logged and counts as neither beaten nor
            // current.
            if (!BattleDB.GetAllBattles().ContainsKey(battle.battleID))
            {
                Debug.LogError("Challenge event battle " + battle.battleID + " not found!");
            }
            else if (BattleDB.BattleIsBeaten(battle.battleID))
            {
                ++battlesBeaten;
            }
            else if (currentEnergyCost < 0)
            {
                currentChallengeBattle = battle;
                currentEnergyCost = BattleDB.GetBattleStaminaCost(battle.battleID);
                energyCost.text = currentEnergyCost.ToString();
                // Forced so the colour is set even if affordability matches the last stored value.
                UpdateEnergyCostColor(true);
            }
        }

        if (currentChallengeBattle == null)
        {
            allBattlesComplete.text = challengeEvent.allBattlesCompleteMessage;
            allBattlesComplete.gameObject.SetActive(true);
            fight.gameObject.SetActive(false);
            aboveFight.gameObject.SetActive(false);
        }

        progress.text = battlesBeaten + "/" + challengeEvent.battles.Count();
        Vector2 fillSize = barFilled.anchorMax;
        // Fraction of battles beaten, e.g. 3 of 5 sets the bar's right anchor to 0.6.
        fillSize.x = (float) battlesBeaten / challengeEvent.battles.Count();
        barFilled.anchorMax = fillSize;

        background.SetSprite(challengeEvent.mainBackgroundImage, false);
        background.gameObject.SetActive(true);

        UpdateTimer();

        if (ready)
        {
            // Input stays blocked until RewardSequence reaches its end.
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            StartCoroutine(RewardSequence(checkpointToCollect, battlesBeaten));
        }
    }

    private IEnumerator RewardSequence(listItem_EventChallengeCheckpoint checkpoint, int battlesBeaten)
    {
        // Starts one step back and grows the bar over 0.6 s, e.g. with 3 of 5 the text shows 2/5,
        // the bar goes from 0.4 to 0.6, then the text becomes 3/5.
        progress.text = (battlesBeaten - 1) + "/" + challengeEvent.battles.Count();
        StartCoroutine(Util.DoForDuration(0.6f, (float x) =>
        {
            Vector2 fillSize = barFilled.anchorMax;
            fillSize.x = (battlesBeaten - 1 + x) / challengeEvent.battles.Count();
            barFilled.anchorMax = fillSize;
        }, () =>
        {
            progress.text = battlesBeaten + "/" + challengeEvent.battles.Count();
        }));

        var button = tooltip.behindCollectDark.GetComponent<Button>();
        // Existing listeners are removed so listeners from earlier sequences do not pile up;
        // tapping the dark backdrop collects this checkpoint.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => { TooltipTapped(checkpoint); });
        tooltip.behindCollectDark.SetActive(true);
        StartCoroutine(Util.Fade(tooltip.behindCollectDark.transform, 0.5f, 0.6f, 0, null));

        // The ready background is hidden, then faded in after 0.4 s of real time.
        Util.SetAlphaRecursively(checkpoint.collectReadyBackground.transform, 0);
        yield return new WaitForSecondsRealtime(0.4f);

        StartCoroutine(Util.Fade(checkpoint.collectReadyBackground.transform, 1, 0.1f, 0, null));
        yield return new WaitForSecondsRealtime(0.1f);

        // Opens the tooltip, since this checkpoint is checkpointToCollect.
        CheckpointTapped(checkpoint);

        StartCoroutine(Util.DoForDuration(0.2f, (float x) =>
        {
            // -|−2x+1|+1 goes from 0 up to 1 at x = 0.5 and back to 0, so the box scales 1 → 1.4 →
            // 1 over 0.2 s.
            checkpoint.box.localScale = Vector3.one * (1 + 0.4f * (-Mathf.Abs(-2 * x + 1) + 1));
        }, null));

        // Input is released after about 0.5 s of real time, while the scale pulse is still
        // playing.
        Singleton<LoadingManager>.Instance.DisableInputBlocker();
    }

    public void DismissTooltip()
    {
        tooltip.Close();
    }

    private void CheckpointTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        // Redirects a tap on another checkpoint to collecting the pending one, so rewards are
        // claimed in order.
        if (checkpointToCollect != null && checkpoint != checkpointToCollect)
        {
            TooltipTapped(checkpointToCollect);
        }
        else
        {
            tooltip.Setup(checkpoint, TooltipTapped);
        }
    }

    private void TooltipTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        DismissTooltip();
        // Only a beaten, uncollected checkpoint triggers collection; other taps just close the
        // tooltip.
        if (checkpoint.beaten && !checkpoint.collected)
        {
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_eventCollectChallengeEventBattleRewards(checkpoint.challengeBattle.id, (ServerObjects.ServerObj_Response resp) =>
            {
                menu_ShowRewards.ShowRewards(resp, (bool worked) =>
                {
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    // Clearing the pending checkpoint lets later taps open each checkpoint's own
                    // tooltip, and re-running Setup on the checkpoint refreshes its collected
                    // state.
                    checkpointToCollect = null;
                    checkpoint.Setup(checkpoint.challengeBattle, CheckpointTapped);
                    if (challengeEvent.completed) VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
                });
            });
        }
    }

    void Update()
    {
        UpdateTimer();
        UpdateEnergyCostColor();
    }

    public void UpdateTimer()
    {
        // Read every frame, but the text is only rebuilt when the whole second changes.
        int secsRemaining = Mathf.FloorToInt((float) this.challengeEvent.schedule.timeRemaining.TotalSeconds);
        if (secsRemaining != this.lastSecsRemaining)
        {
            this.lastSecsRemaining = secsRemaining;
            timer.text = TimeStringConverter.SecToString(secsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
    }

    public void UpdateEnergyCostColor(bool forced = false)
    {
        bool canAffordEnergyCost = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, this.currentEnergyCost, false);
        // The colour is only rewritten when affordability changes or the caller forces it.
        if (forced || this.lastCouldAfford != canAffordEnergyCost)
        {
            this.lastCouldAfford = canAffordEnergyCost;
            energyCost.color = canAffordEnergyCost ? Color.white : ColorConstants.outOfResources;
        }
    }

    public void FightPressed()
    {
        DismissTooltip();
        // Nothing happens when every battle is beaten.
        if (currentChallengeBattle == null) return;
        if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, this.currentEnergyCost, true))
        {
            window.SetActive(false);
            darkBG.SetActive(false);
            heroPicker.gameObject.SetActive(true);
            heroPicker.SetUpChallengeEventBattle(currentChallengeBattle, ButtonStartBattle, () =>
            {
                window.SetActive(true);
                darkBG.SetActive(true);
                VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, false, false);
            }, challengeEvent.useOnlyProperty);
        }
    }

    public void ButtonStartBattle()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);
        // Slots holding -1 are empty and are dropped; the other IDs index the user's units.
        List<Character> unitList = heroPicker.GetSelectedUnits().Where(id => id != -1).Select(id => BlitzHelper.currentUser.units[id]).ToList();
        BattleDBItem bItem = BattleDB.GetAllBattles()[currentChallengeBattle.battleID];
        // The area name is empty when the battle's zone is not in BattleDB.
        BattleInitData.areaName = BattleDB.GetAllBattleZones().ContainsKey(bItem.zoneID) ? BattleDB.GetAllBattleZones()[bItem.zoneID].name : string.Empty;
        BattleInitData.levelName = bItem.name;
        BattleInitData.difficulty = bItem.difficulty;
        BattleStart.StartBattle(currentChallengeBattle.battleID, unitList);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Hides the bottom bar and sets the top bar while this menu is open; OnDisable brings them
        // back.
        VillageManager.Instance.SetBottomVisible(false);
        VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, false, false);
    }

    protected override void OnDisable()
    {
        // VillageManager.Instance is checked because it may already be null when this menu is
        // disabled.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(true);
            VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
        }
        base.OnDisable();
    }
}

/*
 * Drives the battle screen's UI. While enabled, it listens for battle-over, turn-update and
 * skill-selection events and turns them into overhead health panels, target previews, error
 * messages and end-of-battle flows. When a skill is chosen, skillSelected keeps or picks a target.
 * SetTarget then marks the targetable characters and asks the DMCharacterUIHandler panels to
 * preview damage and heals through PreviewSkill and PreviewEffect. Each turn update rebinds the
 * panels and pushes overlapping ones upward on screen. When the battle ends, battleOver clears the
 * panels, builds friendship and per-unit summary data, and reports to the server along a test, PvP
 * or PvE path before a reward sequence is set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Reached through the static Instance(); Awake overwrites s_Singleton, so the most recently
/// awakened manager is the one returned, and OnDestroy clears it.
/// </summary>
public class BattleUIManager : MonoBehaviour
{
    /// <summary>
    /// Raised only from server response callbacks: after a PvP end-match response, or after a
    /// successful PvE battle-over response on a win. Test battles, intro battles and PvE losses
    /// never raise it.
    /// </summary>
    public static event battleComplete onBattleComplete;

    /// <summary>
    /// isPvp is true only from the PvP path; defeatedEnemies is passed through from battleOver and
    /// is null when ButtonBackToVillage triggers the end.
    /// </summary>
    public delegate void battleComplete(bool playerWin, bool isPvp, List<BattleCharacter> defeatedEnemies);

    private static BattleUIManager s_Singleton;

    public RewardSequencePVE rewardSequencePVE;
    public RewardSequencePVP rewardSequencePVP;
    public UITintable combatUITint;
    public RectTransform battleLostPanel;
    public Button battleLostPanelButton;
    public DMCharacterUIHandler[] characterUIHandlers;
    public DMCharacterUIHandler bossCharacterUIHandler;
    public SkillSelectionPanelBehaviour skillSelectionPanel;
    public BattleManager bm;
    public Text progressText;
    public WaveIndicatorPanelBehaviour waveIndicatorPanel;
    public SkillActivationPanelBehaviour skillActivationPanel;
    public menu_BattleOptions battleOptionsMenu;

    /// <summary>
    /// Set in SetTarget whenever the selected skill is not ally-targeted; skillSelected reads it to
    /// keep the same enemy across skill switches, matching by unitID.
    /// </summary>
    public BattleCharacter lastEnemyTarget;

    public Text combatInfoError;
    public TeamPanel bottomPanel;
    public GameObject tapoutsideDetector;


    /// <summary>
    /// The character last passed to SetTarget; while it is non-null, UpdateOverheadPanels deselects
    /// the bottom panel on each refresh.
    /// </summary>
    private BattleCharacter target;

    private BattleCharacter selectedTarget;

    /// <summary>
    /// Handle to the running error animation, kept so that a new message can stop the old fade
    /// before starting its own.
    /// </summary>
    private Coroutine combatInfoErrorAnimationCoroutine = null;

    /// <summary>
    /// Length of the combat tint fade-out at battle end, for both the loss and the non-loss branch.
    /// </summary>
    private static readonly float FADE_DURATION = 0.25f;

    public static BattleUIManager Instance()
    {
        return s_Singleton;
    }

    public static void ClearInstance()
    {
        s_Singleton = null;
    }

    void OnEnable()
    {
        BattleManager.onBattleOver += battleOver;
        // WatchBattle is called on every enable, and OnDisable has no matching call.
        QuestManager.Instance.WatchBattle();
        CharTurnManager.onCharTurnUpdate += charTurnUpdate;
        skillSelectionPanel.onSkillSelected += skillSelected;
    }

    private void OnDisable()
    {
        // Removes exactly the three handlers OnEnable adds, so repeated enable/disable cycles
        // don't stack duplicate subscriptions on the static events.
        BattleManager.onBattleOver -= battleOver;
        CharTurnManager.onCharTurnUpdate -= charTurnUpdate;
        skillSelectionPanel.onSkillSelected -= skillSelected;
    }

    void Awake()
    {
        // Unity runs Awake before OnEnable on the same object, so the instance is already
        // reachable when the event handlers are subscribed.
        s_Singleton = this;
        skillSelectionPanel.hide();
        hideBottomBar();
        bossCharacterUIHandler.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        rewardSequencePVE = null;
        rewardSequencePVP = null;
        // onBattleComplete is static and outlives this object, so every subscriber is dropped
        // here, not just this manager's.
        onBattleComplete = null;
        s_Singleton = null;
    }

    void Start()
    {
        battleLostPanel.gameObject.SetActive(false);
        rewardSequencePVE.gameObject.SetActive(false);
        rewardSequencePVP.gameObject.SetActive(false);
    }

    public void updateProgressText(int currentWave)
    {
        // currentWave is zero-based and the total is the number of enemy groups; with currentWave
        // 0 and three groups the text reads "Wave 1/3".
        progressText.text = string.Format("Wave {0}/{1}", currentWave + 1, BattleInitData.enemies.Count);
    }

    public void TappedOutside()
    {
        skillSelectionPanel.dismissTooltip();
    }

    public void ShowCombatInfoError(string message)
    {
        combatInfoError.text = message;
        // Alpha is restored at once, so the new message is visible even if an earlier fade left
        // the text transparent.
        combatInfoError.GetComponent<CanvasRenderer>().SetAlpha(1.0f);

        // A previous animation still running is stopped, its zoop cancelled and the object
        // deactivated, so the new message starts its animation from the beginning instead of
        // inheriting the old fade.
        if (combatInfoErrorAnimationCoroutine != null)
        {
            StopCoroutine(combatInfoErrorAnimationCoroutine);
            combatInfoErrorAnimationCoroutine = null;
            if (combatInfoError.GetComponent<ZoopAnimation>()
                .IsZooping())
            {
                ZoopAnimation.StopZooping(combatInfoError.gameObject);
            }

            combatInfoError.gameObject.SetActive(false);
        }

        combatInfoErrorAnimationCoroutine = StartCoroutine(CombatInfoErrorAnimation());
    }

    /// <summary>
    /// Plays the zoop, waits each frame until it finishes, holds the message for 2 seconds, fades
    /// it out linearly over 0.5 seconds, then deactivates it.
    /// </summary>
    public IEnumerator CombatInfoErrorAnimation()
    {
        SetCombatInfoErrorAlpha(1.0f);
        ZoopAnimation.StartZoop(combatInfoError.gameObject, true, null);
        while (combatInfoError.GetComponent<ZoopAnimation>()
            .IsZooping())
        {
            yield return null;
        }

        yield return new WaitForSeconds(2.0f);
        float fadeDuration = 0.5f;
        float alpha = 1.0f;
        float fadeEnd = Time.time + fadeDuration;
        while (alpha > 0.0f)
        {
            // Alpha is the fraction of fade time still left: 0.25 seconds into the 0.5-second fade
            // gives 0.5. The clamp at zero ends the loop on the first frame after fadeEnd.
            alpha = Mathf.Max(0.0f, (fadeEnd - Time.time) / fadeDuration);
            SetCombatInfoErrorAlpha(alpha);
            yield return null;
        }

        combatInfoError.gameObject.SetActive(false);
    }

    /// <summary>
    /// Outline and Shadow colours are kept at half the text's alpha so both effects fade along with
    /// it; the text object must carry both components, since the GetComponent results are used
    /// without checks.
    /// </summary>
    public void SetCombatInfoErrorAlpha(float alpha)
    {
        combatInfoError.GetComponent<CanvasRenderer>()
            .SetAlpha(alpha);
        Color outlineColor = combatInfoError.GetComponent<Outline>().effectColor;
        outlineColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Outline>()
            .effectColor = outlineColor;
        Color shadowColor = combatInfoError.GetComponent<Shadow>()
            .effectColor;
        shadowColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Shadow>()
            .effectColor = shadowColor;
    }

    /// <summary>
    /// Handler for BattleManager.onBattleOver; ButtonBackToVillage also calls it directly to end a
    /// PvP match as a loss.
    /// </summary>
    void battleOver(bool playerWin, List<BattleCharacter> defeatedEnemies)
    {
        bossCharacterUIHandler.ClearBattleCharacter();
        foreach (DMCharacterUIHandler dmCharacterUIHandler in characterUIHandlers)
        {
            dmCharacterUIHandler.ClearBattleCharacter();
        }

        // Returns the base time scale to normal speed so any battle speed setting does not carry
        // into the post-battle screens.
        TimeScaleManager.SetBaseTimeScale(1.0f);

        // Emptied before being refilled from this battle's friendship totals and server responses.
        BattleOverData.Clear();

        if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
            PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");

        // Only a non-PvP loss brings in the lost panel, which zoops in once the tint has faded;
        // every other outcome just fades the tint out.
        if (BattleInitData.pvpID == 0 && !playerWin)
        {
            combatUITint.StartFadeOut(
                FADE_DURATION,
                delegate()
                {
                    combatUITint.gameObject.SetActive(false);
                    ZoopAnimation.StartZoop(battleLostPanel.gameObject, true, null);
                    if (BattleInitData.pvpID > 0)
                    {
                        battleLostPanelButton.gameObject.SetActive(false);
                    }
                }
            );
        }
        else
        {
            combatUITint.StartFadeOut(
                FADE_DURATION,
                delegate()
                {
                    combatUITint.gameObject.SetActive(false);
                }
            );
        }

        // The intro tutorial battle stops here: no friendship, no server report, no
        // onBattleComplete and no lastBattleWon update.
        if (IntroTutorialManager.isIntroBattle)
        {
            return;
        }


        BattleOverData.classFriendshipGained = new Dictionary<int, Dictionary<int, int>>();

        // Gets one entry per ordered pair of distinct heroes, so three heroes give six entries
        // (A→B and B→A both), each worth 50 exp plus the dev boost.
        List<ServerObjects.FriendshipObj> fri = new List<ServerObjects.FriendshipObj>();

        List<object> heroBattleEnds = new List<object>();
        List<object> enemyBattleEnds = new List<object>();

        //Hero team friendship exp
        foreach (Character h1 in BattleInitData.heroes)
        {
            foreach (Character h2 in BattleInitData.heroes)
            {
                ServerObjects.FriendshipObj friend = new ServerObjects.FriendshipObj();
                // Pairs are skipped by unitID, not classID, so two different units of the same
                // class still form a pair.
                if (h1.unitID != h2.unitID)
                {
                    friend.classID1 = h1.classID;
                    friend.classID2 = h2.classID;
                    friend.exp = 50 + DevCheats.devFriendBoost;
                    fri.Add(friend);
                }
            }

            float percentLeft = h1.hp / h1.maxHP;

            // Every hero adds one summary entry, whatever the pair loop above produced.
            heroBattleEnds.Add(
                new qe<int, int, float, int>(h1.classID, h1.level, percentLeft, Mathf.RoundToInt(h1.displayPower))
            );
        }

        //Track enemy power levels
        foreach (Character[] enemyUnits in BattleInitData.enemies)
        {
            foreach (Character e in enemyUnits)
            {
                float percentLeft = e.hp / e.maxHP;

                enemyBattleEnds.Add(
                    new qe<int, int, float, int>(e.classID, e.level, percentLeft, Mathf.RoundToInt(e.displayPower))
                );
            }
        }


        // A non-empty list needs at least two heroes with different unitIDs; test battles never
        // send friendship.
        if (!BattleInitData.isBattleTest && fri.Count > 0)
            BlitzHelper.currentUser.AddFriendShip(fri);


        //This is net friendship gained, not net current tier
        for (int i = 0; i < fri.Count; i++)
        {
            int c1 = fri[i].classID1;
            int c2 = fri[i].classID2;
            int exp = fri[i].exp;
            if (BattleOverData.classFriendshipGained.ContainsKey(c1))
            {
                if (BattleOverData.classFriendshipGained[c1]
                    .ContainsKey(c2))
                {
                    BattleOverData.classFriendshipGained[c1][c2] += exp;
                }
                else
                {
                    BattleOverData.classFriendshipGained[c1][c2] = exp;
                }
            }
            else
            {
                Dictionary<int, int> d = new Dictionary<int, int>();
                d.Add(c2, exp);
                BattleOverData.classFriendshipGained.Add(c1, d);
            }
        }

        // Recorded for every non-intro outcome before the branch on battle type.
        BattleInitData.lastBattleWon = playerWin;

        // Test battles make no server call; they show the big loading screen and then load
        // PostBattleClear.
        if (BattleInitData.isBattleTest)
        {
            LoadingManager.Instance.ShowBigLoad(null, -1.0f, delegate()
            {
                SceneManager.LoadScene("PostBattleClear");
            });
        }
        else if (BattleInitData.pvpID != 0)
        {
            // A faked PvP win grants one placement-match key: the first one in
            // s_PlacementMatchkeys the user does not yet own.
            if (BattleInitData.pvpFaked && playerWin)
            {
                for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
                {
                    if (!BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                    {
                        ServerManager.Instance.SendMSG_addKey(DB.PvpDB.s_PlacementMatchkeys[i], true);
                        break;
                    }
                }
            }

            // battleEnds objects contain the class ID, level, % hp left and power level of each enemy and your heroes, for tracking which battles are too easy or too hard.

            ServerManager.Instance.SendMSG_pvpEndMatch(
                BattleInitData.pvpID,
                BattleInitData.pvpOpponentData.userID,
                playerWin,
                heroBattleEnds,
                enemyBattleEnds,
                null,
                delegate(ServerObjects.ServerObj_Response resp)
                {
                    // The response fills BattleOverData, saves the raw JSON when anything was
                    // added, passes the rewards on after a win, updates daily wins, sets up the
                    // PvP rewards and raises onBattleComplete.
                    BattleOverData.AddItemsFromResponse(resp);

                    if (resp.curAdded != null)
                    {
                        BattleOverData.currencyGained = resp.curAdded;
                    }

                    if (resp.itemsAdded != null || resp.keysAdded != null || resp.curAdded != null)
                    {
                        // The raw JSON is stored under menu_Pvp's uncollected-rewards key whenever
                        // items, keys or currency came back.
                        PlayerPrefs.SetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, resp.rawJson);
                    }

                    if (playerWin)
                    {
                        BattleManager.RewardsReceived(resp, playerWin);
                    }

                    // Overwritten from the response on a loss as well as on a win.
                    BlitzHelper.currentUser.pvpDailyWins = resp.pvpDayWins;

                    // The PvP reward sequence is set up inside the GetBrawl callback, not directly
                    // in this response handler.
                    BrawlManager.Instance.GetBrawl(
                        delegate(Brawl brawl)
                        {
                            rewardSequencePVP.Setup(resp, brawl, playerWin);
                        },
                        true
                    );

                    SingletonWithoutMonoBehaviour<SocialManager>.Instance.ReportPVPScore();

                    if (onBattleComplete != null)
                    {
                        onBattleComplete(playerWin, true, defeatedEnemies);
                    }

                    AnalyticsManager.Instance.DoBattle(resp, playerWin);
                }
            );
        }
        else if (BattleInitData.GetBattleID() != 0)
        {
            // On the PvE path only a win contacts the server; a loss just logs analytics with a
            // null response.
            if (playerWin)
            {
                // Only the first win of a battle known to BattleDB stores that battle's winKey
                // under the map mission's recent-win key; later wins leave it unchanged.
                if (DB.BattleDB.s_Battles.ContainsKey(BattleInitData.GetBattleID()) &&
                    !BattleInitData.battleHasBeenBeatenBefore)
                {
                    PlayerPrefs.SetInt(
                        MapMissionPanel.RECENT_BATTLE_WIN_KEY,
                        DB.BattleDB.s_Battles[BattleInitData.GetBattleID()].winKey
                    );
                }

                // The friendship pairs go to the server as an array; the callback checks resp for
                // null before every use.
                ServerManager.Instance.SendMSG_battleOver(
                    fri.ToArray(),
                    delegate(ServerObjects.ServerObj_Response resp)
                    {
                        if (resp != null)
                            BattleOverData.AddItemsFromResponse(resp);

                        if (resp != null && resp.curAdded != null)
                        {
                            BattleOverData.currencyGained = resp.curAdded;
                        }

                        // Rewards and onBattleComplete need a non-null, successful response.
                        // Otherwise a popup appears, and its OK flees through a menu_BattleOptions
                        // found in the scene, or loads Village if none exists.
                        if (resp != null && resp.success)
                        {
                            rewardSequencePVE.Setup(resp);

                            if (onBattleComplete != null)
                            {
                                onBattleComplete(playerWin, false, defeatedEnemies);
                            }

                            AnalyticsManager.Instance.DoBattle(resp, playerWin);
                        }
                        else
                        {
                            // Let the player know something went wrong,
                            // and return them to the training ground battle menu
                            PopupManager.Instance()
                                .NewOkayPopup(
                                    "Error Completing Battle",
                                    "There was an issue finalizing this battle.  Please try again later.  We apologize for this inconvenience.",
                                    delegate()
                                    {
                                        menu_BattleOptions battleOpts = UnityEngine.Object.FindObjectOfType<menu_BattleOptions>();

                                        if (battleOpts != null)
                                        {
                                            battleOpts.FleeNoQuestionsAsked();
                                        }
                                        else
                                        {
                                            SceneManager.LoadScene("Village");
                                        }
                                    }
                                );
                        }
                    }
                );
            }
            else
            {
                AnalyticsManager.Instance.DoBattle(null, playerWin);
            }
        }
    }

    /// <summary>
    /// Each turn-order update rebinds and repositions every overhead panel.
    /// </summary>
    void charTurnUpdate(List<TurnOrderData> data)
    {
        UpdateOverheadPanels(data, true);
    }

    void UpdateOverheadPanels(List<TurnOrderData> data, bool isTurnStart = false)
    {
        // Every panel is unhidden first, so a panel hidden by hideAllOverheadPanels shows again on
        // the next turn update.
        showAllOverheadPanels();
        bool bossPanelWasShown = false;

        foreach (TurnOrderData characterData in data)
        {
            if (characterData == null)
            {
                continue;
            }

            // Non-boss characters are matched to a panel by team index; boss entries use the boss
            // panel below and activate it.
            DMCharacterUIHandler charUI = GetCharacterUIHandler(characterData.battleCharacter);

            if (characterData.isBoss)
            {
                bossCharacterUIHandler.gameObject.SetActive(true);
                bossCharacterUIHandler.SetBattleCharacter(characterData.battleCharacter);
                bossPanelWasShown = true;
            }
            else
            {
                charUI.SetBattleCharacter(characterData.battleCharacter);
            }
        }

        // The wave progress box is shown only when no boss entry was in this update.
        if (!bossPanelWasShown)
        {
            progressText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            progressText.transform.parent.gameObject.SetActive(false);
        }

        CorrectOverheadPanelOverlap();

        if (target != null)
        {
            bottomPanel.Deselect();
        }
    }

    /// <summary>
    /// Records the target and remembers the enemy target. It gets the targetable characters from
    /// BattleManager's target indicators, selects the target in the bottom panel during skill
    /// selection, clears earlier previews, then shows damage modifiers and health previews.
    /// </summary>
    public void SetTarget(BattleCharacter targetedCharacter, bool userInitiated = false)
    {
        target = targetedCharacter;
        var activeChar = bm.characterTurnManager.activeCharacter;
        Skill skill = activeChar.selectedSkill;
        // lastEnemyTarget is read from skillManager.m_TargetedCharacter rather than from the
        // argument; the two are the same when skillSelected makes the call.
        if (skill.targetType != SkillTargetType.Allies)
        {
            // remember the enemy target for later skill selections
            lastEnemyTarget = BattleManager.Instance().skillManager.m_TargetedCharacter;
        }

        List<BattleCharacter> targetableCharacters = bm.setupTargetIndicators(
            activeChar.character,
            skill
        );

        if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
        {
            bottomPanel.Select(targetedCharacter);
        }

        // Every panel's previews are cleared first, so only the current skill and target are
        // previewed.
        for (int i = 0; i < characterUIHandlers.Length; i++)
        {
            characterUIHandlers[i].ClearBonusDamageEffects();
            characterUIHandlers[i].ClearPotentialHealthChanges();
        }

        bossCharacterUIHandler.ClearPotentialHealthChanges();
        bossCharacterUIHandler.ClearBonusDamageEffects();

        for (int i = 0; i < targetableCharacters.Count; i++)
        {
            DMCharacterUIHandler ui = GetCharacterUIHandler(targetableCharacters[i]);

            if (skill.doesDamage)
            {
                float modifier = 1.0f;
                // Every targetable character's panel shows the attacker's damage modifier against
                // it, even when the skill hits only one of them.
                modifier = activeChar.character.GetDamageModifier(targetableCharacters[i].character);
                ui.ShowBonusDamageEffect(modifier);
            }

            if (skill.numTargets != 1 || targetableCharacters[i] == target)
            {
                // Skill multi-targets: preview skill on all targets
                // Skill only one enemy: preview skill only on targeted character
                PreviewSkill(activeChar, targetableCharacters[i], skill);
            }
        }

        // The skill's caster effect is spawned and previewed against the target separately from
        // the effects PreviewSkill spawns.
        Effect casterEffect = skill.SpawnCasterEffect(activeChar, target);
        PreviewEffect(activeChar, target, casterEffect);
    }

    private void PreviewEffect(BattleCharacter battleCharacter, BattleCharacter target, Effect effect)
    {
        // Only guaranteed effects are previewed: a chance of 0.75 returns here, while 1.0 (within
        // EPSILON) goes on.
        if (effect == null || effect.chance < 1.0f - Core.Util.EPSILON)
        {
            return;
        }

        float previousAmount = 0;

        if (effect.type == EffectType.ChargeUp)
        {
            // A charge-up effect previews its charged skill by recursing through PreviewSkill;
            // previousAmount stays 0 for this effect.
            PreviewSkill(battleCharacter, target, (effect as ChargeUpEffect).chargeUpSkill);
        }
        else if (effect.doesDamage)
        {
            DMCharacterUIHandler ui = GetCharacterUIHandler(effect.applyTo);
            // The amount AddPotentialDamage returns is kept and handed to the chained
            // sequenceEffect below.
            previousAmount = ui.AddPotentialDamage(effect.damagePreviewWithoutSequence);
        }
        // don't preview heals if they can't heal any damage
        else if (effect.isHeal && !target.character.HasEffect(EffectType.Wound))
        {
            DMCharacterUIHandler ui = GetCharacterUIHandler(effect.applyTo);
            previousAmount = ui.AddPotentialHeal(effect.healPreview);
        }

        if (effect.sequenceEffect != null)
        {
            effect.sequenceEffect.previousAmount = previousAmount;
        }
    }

    private void PreviewSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill)
    {
        // Each spawned effect goes through PreviewEffect with the same caster and target, so
        // nested charge-up skills are expanded in turn.
        List<Effect> skillEffects = skill.SpawnEffects(battleCharacter, target);
        for (int i = 0, length = skillEffects.Count; i < length; ++i)
        {
            PreviewEffect(battleCharacter, target, skillEffects[i]);
        }
    }


    /// <summary>
    /// Bosses map to the boss panel. Heroes use their teamIndex, and enemies use teamIndex plus
    /// MAX_SELECTABLE_UNITS, so enemy teamIndex 1 lands at MAX_SELECTABLE_UNITS + 1. Indexes
    /// outside the array return null.
    /// </summary>
    private DMCharacterUIHandler GetCharacterUIHandler(BattleCharacter battleCharacter)
    {
        if (battleCharacter.character.isBoss)
        {
            return bossCharacterUIHandler;
        }

        int uiIndex = battleCharacter.teamIndex + (battleCharacter.isHeroTeam ? 0 : subMenu_HeroPicker.MAX_SELECTABLE_UNITS);
        if (uiIndex < 0 || uiIndex >= characterUIHandlers.Length)
        {
            return null;
        }

        return characterUIHandlers[uiIndex];
    }

    private bool Overlaps(Rect rect, Rect otherRect)
    {
        return rect.Overlaps(otherRect);
    }

    private bool Overlaps(int index, int count, Rect rect, Rect[] rects)
    {
        for (int i = 0; i < count; ++i)
        {
            if (i != index && rects[i].Overlaps(rect))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Turns an upward screen-space shift into world height. It casts rays through the panel centre
    /// and the shifted point, intersects both with a vertical plane through the character facing
    /// the camera, and adds the difference in world y to overheadOffset.
    /// </summary>
    private void IncreaseOverheadOffset(BattleChar battleChar, Vector2 center, float screenYOffsetIncrease)
    {
        Ray originalRay = Camera.main.ScreenPointToRay(center);
        Ray newRay = Camera.main.ScreenPointToRay(center + (Vector2.up * screenYOffsetIncrease));

        Vector3 worldPositionToCamera = Camera.main.transform.position - battleChar.transform.position;
        // Zeroing y makes the plane's normal horizontal, so the plane stands upright and the two
        // hit points differ in height along the character's vertical axis.
        worldPositionToCamera.y = 0;

        Plane plane = new Plane(worldPositionToCamera.normalized, battleChar.transform.position);
        float distForOld;
        plane.Raycast(originalRay, out distForOld);

        float distForNew;
        plane.Raycast(newRay, out distForNew);

        Vector3 worldPosOld = originalRay.GetPoint(distForOld);
        Vector3 worldPosNew = newRay.GetPoint(distForNew);
        float worldYOffsetIncrease = worldPosNew.y - worldPosOld.y;

        battleChar.overheadOffset += worldYOffsetIncrease;
    }

    /// <summary>
    /// The panel whose character is nearer the camera sorts first.
    /// </summary>
    private bool SortsBefore(DMCharacterUIHandler panel, DMCharacterUIHandler otherPanel)
    {
        return Vector3.Distance(panel.GetBattleCharacter().transform.position, Camera.main.transform.position) <
               Vector3.Distance(otherPanel.GetBattleCharacter().transform.position, Camera.main.transform.position);
    }

    /// <summary>
    /// Expects panels ordered nearest-first. Each panel is moved to first sibling in turn, so
    /// farther panels end up earlier in the sibling order and are drawn beneath nearer ones.
    /// </summary>
    private void CorrectOverlap(List<DMCharacterUIHandler> panels)
    {
        Rect[] panelRects = new Rect[panels.Count];
        for (int i = 0; i < panels.Count; ++i)
        {
            BattleCharacter character = panels[i].GetBattleCharacter();
            BattleChar battleChar = character.battleChar;
            panels[i].SetAsFirstSibling();
            panelRects[i] = Core.Util.ScreenRectForRectTransform(panels[i].GetComponent<RectTransform>());
            // Extends the rect one full width to the left, so the overlap test covers twice the
            // panel's width.
            panelRects[i].xMin -= panelRects[i].width;
            bool wasChanged = false;

            for (int j = 0; j < i; ++j)
            {
                // Checks only against nearer panels, whose rects are already adjusted. Example: if
                // panel j spans y 100–140 and panel i starts at 120, the increase is 20, so i is
                // moved up to start at 140.
                if (Overlaps(panelRects[i], panelRects[j]))
                {
                    wasChanged = true;
                    float increase = panelRects[j].yMax - panelRects[i].yMin;
                    IncreaseOverheadOffset(battleChar, panelRects[i].center, increase);
                    panelRects[i].center += (Vector2.up * increase);
                }
            }

            // PositionUI is reapplied only for panels whose offset changed;
            // CorrectOverheadPanelOverlap already positioned all in-use panels before sorting.
            if (wasChanged)
            {
                panels[i].PositionUI();
            }
        }
    }

    /// <summary>
    /// Splits in-use panels by team and insertion-sorts each list nearest-first using SortsBefore,
    /// then resolves overlaps per team, so hero and enemy panels are never pushed apart from each
    /// other. The boss panel is not in characterUIHandlers and is left alone.
    /// </summary>
    void CorrectOverheadPanelOverlap()
    {
        var heroes = new List<DMCharacterUIHandler>(subMenu_HeroPicker.MAX_UNITS);
        var enemies = new List<DMCharacterUIHandler>(subMenu_HeroPicker.MAX_UNITS);
        for (int i = 0; i < characterUIHandlers.Length; ++i)
        {
            if (!characterUIHandlers[i].IsInUse())
            {
                continue;
            }

            // Positioned before sorting so the screen rects read later reflect this turn's
            // character positions.
            characterUIHandlers[i].PositionUI();

            if (characterUIHandlers[i].GetBattleCharacter().isHeroTeam)
            {
                bool didInsert = false;
                for (int j = 0; j < heroes.Count; ++j)
                {
                    if (SortsBefore(characterUIHandlers[i], heroes[j]))
                    {
                        didInsert = true;
                        heroes.Insert(j, characterUIHandlers[i]);
                        break;
                    }
                }

                if (!didInsert)
                {
                    heroes.Add(characterUIHandlers[i]);
                }
            }
            else
            {
                bool didInsert = false;
                for (int j = 0; j < enemies.Count; ++j)
                {
                    if (SortsBefore(characterUIHandlers[i], enemies[j]))
                    {
                        didInsert = true;
                        enemies.Insert(j, characterUIHandlers[i]);
                        break;
                    }
                }

                if (!didInsert)
                {
                    enemies.Add(characterUIHandlers[i]);
                }
            }
        }

        CorrectOverlap(heroes);
        CorrectOverlap(enemies);
    }

    public void tutorialSkillSelect(int skillIndex)
    {
        // The tutorial counts as user-initiated, so selecting the already-selected skill confirms
        // its target just as a second tap does.
        skillSelected(skillIndex, true);
    }

    /// <summary>
    /// Handler for onSkillSelected. It stores the chosen skill, keeps the current target if its
    /// unitID is still among the valid targets, and otherwise picks a new one. After SetTarget, a
    /// second user tap on the same skill confirms the target through charClicked.
    /// </summary>
    void skillSelected(int skillIndex, bool userInitiated)
    {
        BattleCharacter characterTurn = bm.characterTurnManager.activeCharacter;

        // Computed before selectedSkill is overwritten on the next line; after that, the
        // comparison would always be true.
        bool skillAlreadySelected = userInitiated && characterTurn.selectedSkill == characterTurn.activeSkills[skillIndex];

        characterTurn.selectedSkill = characterTurn.activeSkills[skillIndex];
        Skill skill = bm.characterTurnManager.activeCharacter.activeSkills[skillIndex];
        var allTargets = SkillTargetManager.GetAllPossibleTargets(bm.characterTurnManager.activeCharacter, bm.characterTurnManager.activeCharacter.selectedSkill);
        List<BattleCharacter> allPossibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(allTargets);

        // ensure that if someone is targeted they're still a valid target
        if (BattleManager.Instance().skillManager.m_TargetedCharacter == null || !allPossibleTargets.Any(x => x.character.unitID == BattleManager.Instance().skillManager.m_TargetedCharacter.character.unitID))
        {
            // only allies can target self
            if (skill.targetType == SkillTargetType.Allies)
            {
                // Ally skills fall back to the caster when the caster is targetable or when there
                // are no targets at all; otherwise the first valid target is used.
                if (allPossibleTargets.Any(x => x == characterTurn) || allPossibleTargets.Count == 0)
                {
                    BattleManager.Instance().skillManager.m_TargetedCharacter = characterTurn;
                }
                else
                {
                    // if they can't target themselves then just go for the first one
                    BattleManager.Instance().skillManager.m_TargetedCharacter = allPossibleTargets.First();
                }
            }
            else
            {
                // prefer the last enemy target if it is still valid, otherwise pick a new one
                if (lastEnemyTarget != null && allPossibleTargets.Any(x => x.character.unitID == lastEnemyTarget.character.unitID))
                {
                    BattleManager.Instance().skillManager.m_TargetedCharacter = lastEnemyTarget;
                }
                else if (allPossibleTargets.Count > 0)
                {
                    // for damaging skills, target the character which would give the highest damage.
                    if (skill.doesDamage)
                    {
                        // Each target is scored by its summed damage preview; a lethal hit is
                        // scored as hp × (1 + kill-shot bonus). With a bonus of 0.5, a 40-hp
                        // target taking 60 scores 60 and a 100-hp target taking 70 scores 70, so
                        // the latter wins. Ties and all-zero scores keep the earlier target.
                        float highestDamage = 0.0f;
                        BattleCharacter bestTarget = allPossibleTargets[0];
                        foreach (BattleCharacter target in allPossibleTargets)
                        {
                            List<Effect> skillEffects = skill.SpawnEffects(characterTurn, target);
                            float skillDamage = skillEffects.Sum(x => x.damagePreviewWithoutSequence);
                            if (skillDamage >= target.character.hp)
                            {
                                skillDamage = target.character.hp * (1 + GSProperties.ByIdAsFloat("kill shot default target bonus"));
                            }

                            if (skillDamage > highestDamage)
                            {
                                highestDamage = skillDamage;
                                bestTarget = target;
                            }
                        }

                        BattleManager.Instance().skillManager.m_TargetedCharacter = bestTarget;
                    }
                    else
                    {
                        // Non-damaging enemy skills pick a random valid target; the integer
                        // Random.Range excludes its upper bound, so any index from 0 to Count-1
                        // can come up.
                        BattleManager.Instance().skillManager.m_TargetedCharacter =
                            allPossibleTargets[UnityEngine.Random.Range(0, allPossibleTargets.Count)];
                    }
                }
            }
        }

        SetTarget(BattleManager.Instance().skillManager.m_TargetedCharacter, userInitiated);
        if (skillAlreadySelected)
        {
            // A confirming tap with no targets or no targeted character shows the error instead of
            // acting.
            if (allPossibleTargets.Count == 0 || BattleManager.Instance().skillManager.m_TargetedCharacter == null)
            {
                Instance().ShowCombatInfoError("No possible targets");
            }
            else
            {
                BattleManager.Instance().charClicked(BattleManager.Instance().skillManager.m_TargetedCharacter);
            }
        }
    }

    public void initSkillMenu(List<Skill> data, Character character)
    {
        skillSelectionPanel.init(data);
    }

    /// <summary>
    /// Hides the skill panel and clears previews from every panel, including the boss panel.
    /// </summary>
    public void hideSkillMenu()
    {
        skillSelectionPanel.hide();
        for (int i = 0; i < characterUIHandlers.Length; i++)
        {
            characterUIHandlers[i].ClearPotentialHealthChanges();
            characterUIHandlers[i].ClearBonusDamageEffects();
        }

        bossCharacterUIHandler.ClearPotentialHealthChanges();
        bossCharacterUIHandler.ClearBonusDamageEffects();
    }

    public void minimizeOverheadPanels()
    {
        return;
    }

    public void showBottomBar()
    {
        // Shown only while the bottom panel holds a character; clearBottomBar drops that
        // character, so this does nothing until another one is assigned.
        if (bottomPanel.battleCharacter != null)
        {
            bottomPanel.mainPanel.gameObject.SetActive(true);
        }
    }

    public void clearBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
        bottomPanel.battleCharacter = null;
    }

    public void hideBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only sets each panel's m_Hide flag, boss included; UpdateOverheadPanels calls this on every
    /// refresh.
    /// </summary>
    public void showAllOverheadPanels()
    {
        foreach (DMCharacterUIHandler c in characterUIHandlers)
        {
            c.m_Hide = false;
        }

        bossCharacterUIHandler.m_Hide = false;
    }

    public void hideAllOverheadPanels()
    {
        foreach (DMCharacterUIHandler c in characterUIHandlers)
        {
            c.m_Hide = true;
        }

        bossCharacterUIHandler.m_Hide = true;
    }

    public void ButtonBackToVillage()
    {
        // A PvP match is ended through battleOver as a loss with null defeatedEnemies, so the
        // match is still reported; other battles load PostBattleClear directly without a server
        // report.
        if (BattleInitData.pvpID > 0)
        {
            battleOver(false, null);
            return;
        }

        SceneManager.LoadScene("PostBattleClear");
    }

    /// <summary>
    /// Completes only after the fight indicator's tween has finished and its 0.25-second hold has
    /// passed.
    /// </summary>
    public IEnumerator ShowBattleStartIndicator(string message) {
        yield return StartCoroutine(ShowFightIndicator());
    }

    /// <summary>
    /// Polls the tween each frame until it stops playing, then holds for 1 second before the caller
    /// continues.
    /// </summary>
    public IEnumerator ShowWaveIndicator(string areaName, string levelName, int wave, int maxWaves) {
        CanvasGroup wavePanelCanvasGroup = waveIndicatorPanel.GetComponent<CanvasGroup>();
        Sequence tweenSequence = TweenSequenceDB.GetBattleWaveIndicatorShowSequence(wavePanelCanvasGroup, wave, maxWaves, areaName, levelName);

        while (tweenSequence.IsPlaying()) {
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);
    }

    public IEnumerator ShowFightIndicator() {
        CanvasGroup wavePanelCanvasGroup = waveIndicatorPanel.GetComponent<CanvasGroup>();
        Sequence tweenSequence = TweenSequenceDB.GetFightPanelShowSequence(wavePanelCanvasGroup);

        while (tweenSequence.IsPlaying()) {
            yield return null;
        }

        yield return new WaitForSeconds(0.25f);
    }

    public void ShowSkillActivation(Skill skill) {
        skillActivationPanel.ShowSkill(skill);
    }

    /// <summary>
    /// Sets the cooldown of every hero's active skills to zero, then rebuilds the skill menu for
    /// the active character so the panel shows the reset.
    /// </summary>
    public void DevResetCooldowns()
    {
        //Loop through heroes and reset all cooldowns
        foreach (BattleCharacter battleChar in bm.characterManager.heroes.Values)
        {
            foreach (Skill skill in battleChar.activeSkills)
            {
                skill.currentCooldown = 0;
            }
        }
        BattleCharacter characterTurn = bm.characterTurnManager.activeCharacter;

        initSkillMenu(characterTurn.activeSkills, characterTurn.character);
    }
}

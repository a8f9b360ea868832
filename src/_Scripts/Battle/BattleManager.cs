/*
 * Runs a wave-based, turn-based battle scene from loading to the win or loss result. Start
 * downloads the asset bundles for the map, every hero, every enemy wave and their skill
 * controllers, builds the character and skill managers, sets up the heroes and each enemy group,
 * then starts wave 0. Each wave (startBattleGroup) moves and rotates the heroes, shows the wave
 * indicators, applies passives and hands off to the turn loop: initNextCharTurn picks the actor,
 * then CPU, auto-battle or player input runs startCharAction, which ends in charActionDone, which
 * calls initNextCharTurn again. currentGroup is the shared wave index, and currentState is the
 * phase that input handlers and Update check. Results leave through static events, which OnDestroy
 * resets.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using DB;
using DG.Tweening;
using UnityEngine.SceneManagement;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using System;

/// <summary>
/// Scene-level controller, reachable from other code through the static s_Singleton that Awake
/// assigns.
/// </summary>
public class BattleManager : MonoBehaviour
{
	/// <summary>
	/// Set once setup in Start finishes; CharacterSetupError reads it to choose between fleeing at
	/// once and flagging BattleInitData.battleCanceled for Start to act on.
	/// </summary>
	[System.NonSerialized]
	public bool loadingComplete;

	[System.NonSerialized]
	public bool delayStart;

	/// <summary>
	/// When true, bundle unloading between waves is skipped and wave analytics are sent.
	/// </summary>
	[System.NonSerialized]
	public bool isTutorialBattle;

	/// <summary>
	/// Refreshed on every turn from the active character's team.
	/// </summary>
	[System.NonSerialized]
	public bool isHeroesTurn;

	public CharTurnManager characterTurnManager;

	[SerializeField]
	private BattleUIManager battleUIManager;

	[System.NonSerialized]
	public RailManager map;

	[System.NonSerialized]
	public CharManager characterManager;

	/// <summary>
	/// Zero-based wave index; only groupFinished increments it, and it indexes enemy groups, turn
	/// setup, cleanup and story lookups.
	/// </summary>
	[System.NonSerialized]
	public int currentGroup;

	[System.NonSerialized]
	public SkillManager skillManager;

	/// <summary>
	/// Filled by setupTargetIndicators and nulled when an action starts.
	/// </summary>
	[System.NonSerialized]
	public List<BattleCharacter> possibleTargets;

	[System.NonSerialized]
	public bool endOfBattlePunch;

	/// <summary>
	/// Phase of the current turn; charClicked and AutoBattleActivated act only in the selection
	/// phases, and Update ends the select wait once the state leaves them.
	/// </summary>
	private BattleState currentState;

	/// <summary>
	/// Prefab names requested in Start; CleanUpNotNeededAssetBundles compares their bundles against
	/// the bundles still needed.
	/// </summary>
	public HashSet<string> loadedAssetNames = new HashSet<string>();

	/// <summary>
	/// Drained in charActionDone, which calls Killed() on each entry.
	/// </summary>
	[System.NonSerialized]
	public List<BattleCharacter> charactersKilledThisTurn = new List<BattleCharacter>();

	/// <summary>
	/// Appended by OnCharacterKilled, passed to onBattleOver and cleared in CleanUp.
	/// </summary>
	private List<BattleCharacter> defeatedEnemies = new List<BattleCharacter>();

	/// <summary>
	/// Set by endBattle; the next initNextCharTurn destroys the current wave's characters and stops
	/// the turn loop instead of starting a turn.
	/// </summary>
	private bool battleEnded;

	public delegate void waveStart(int wave);

	public delegate void battleOver(bool playerWin, List<BattleCharacter> defeatedEnemies);

	public delegate void rewardsReceived(ServerObj_Response response, bool playerWin);

	public delegate void characterTapped(BattleCharacter target);

	public enum BattleState
	{
		INITIALIZING = 0,
		TRANSITION = 1,
		CPU_SKILL_SELECTION = 2,
		PLAYER_SKILL_SELECTION = 3,
		ACTION_IN_PROGRESS = 4,
		ACTION_DONE = 5
	}

	/// <summary>
	/// Animator state hashes meaning the select animation has reached its loop or idle; Update
	/// stops waiting once the active character's current state hash is one of these.
	/// </summary>
	private static readonly List<int> HASHED_SELECT_STATE_NAMES = new List<int>
	{
		Animator.StringToHash("Select_Loop"),
		Animator.StringToHash("idle2")
	};

	private bool playingSelectAnimation;

	/// <summary>
	/// Upper bound in seconds on waiting for the select animation.
	/// </summary>
	private static readonly float FAIL_SAFE_SELECT_WAIT_TIME = 2f;

	private float selectTimer;

	public static event waveStart onWaveStart;

	public static event battleOver onBattleOver;

	public static event rewardsReceived onRewardsReceived;

	public static event characterTapped onCharacterTapped;

	public static BattleManager s_Singleton = null;

	public static BattleManager Instance()
	{
		return BattleManager.s_Singleton;
	}

	/// <summary>
	/// Dereferences s_Singleton without a check, so it may only be called while a BattleManager
	/// exists.
	/// </summary>
	public static BattleState GetCurrentState()
	{
		return BattleManager.s_Singleton.currentState;
	}

	/// <summary>
	/// Drops references to managers and defeated enemies, then forces a GC and unloads unreferenced
	/// Unity assets; characterTurnManager is dereferenced without a check, so it must still be
	/// assigned here.
	/// </summary>
	public void CleanUp()
	{
		battleUIManager = null;
		if (characterManager != null)
		{
			characterManager.CleanUp();
		}
		characterManager = null;
		characterTurnManager.CleanUp();
		characterTurnManager = null;
		if (skillManager != null)
		{
			skillManager.m_TargetedCharacter = null;
			skillManager = null;
		}
		defeatedEnemies.Clear();
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Static forwarder; does nothing when nobody is subscribed.
	/// </summary>
	public static void RewardsReceived(ServerObj_Response response, bool playerWin)
	{
		if (BattleManager.onRewardsReceived != null)
		{
			BattleManager.onRewardsReceived(response, playerWin);
		}
	}

	/// <summary>
	/// Only flags the end and plays audio; the turn loop notices battleEnded on its next
	/// initNextCharTurn.
	/// </summary>
	public void endBattle(bool win)
	{
		battleEnded = true;
		playBattleOverAudio(win);
	}

	public void playBattleOverAudio(bool win)
	{
		Singleton<AudioManager>.Instance.SetGameState((!win) ? AudioManager.GameState.BATTLE_LOST : AudioManager.GameState.BATTLE_WON);
	}

	private void Awake()
	{
		// Sprite swapping stays held until Start has downloaded the bundles and clears this flag.
		BattleManager.s_Singleton = this;
		SpriteSwapper.s_DelaySwap = true;
	}

	private void OnDestroy()
	{
		CleanUp();
		BattleManager.s_Singleton = null;
		// Static events outlive this instance, so handlers are removed to keep them from firing in
		// a later battle.
		BattleManager.onWaveStart = null;
		BattleManager.onBattleOver = null;
		BattleManager.onRewardsReceived = null;
		BattleManager.onCharacterTapped = null;
	}

	/// <summary>
	/// Keeps bundles for the hero team and for enemy waves from currentGroup onward, and unloads
	/// bundles reached only from loadedAssetNames. For example, at currentGroup 1 of 3 waves,
	/// bundles used only by wave 0 enemies are unloaded. The fixed shared bundle list in Start is
	/// never in loadedAssetNames, so it is never a candidate.
	/// </summary>
	private void CleanUpNotNeededAssetBundles()
	{
		HashSet<string> hashSet = new HashSet<string>();
		foreach (BattleCharacter item in GetHeroTeam())
		{
			Character character = item.character;
			hashSet.Add(character.resourceName);
			foreach (Skill skill2 in character.skills)
			{
				hashSet.Add(skill2.controller);
			}
		}
		for (int i = currentGroup; i < BattleInitData.enemies.Count; i++)
		{
			foreach (Character character2 in BattleInitData.enemies[i])
			{
				hashSet.Add(character2.resourceName);
				foreach (Skill skill3 in character2.skills)
				{
					hashSet.Add(skill3.controller);
				}
			}
		}
		List<string> assetBundleNamesForPrefabNames = ABM.Instance.GetAssetBundleNamesForPrefabNames(hashSet.ToList(), true);
		List<string> assetBundleNamesForPrefabNames2 = ABM.Instance.GetAssetBundleNamesForPrefabNames(loadedAssetNames.ToList(), true);
		// Bundles that were loaded but are absent from the needed set.
		List<string> list = assetBundleNamesForPrefabNames2.Except(assetBundleNamesForPrefabNames).ToList();
		// Tutorial battles never unload bundles.
		if (list.Count > 0 && !isTutorialBattle && ABM.Instance != null)
		{
			foreach (string item2 in list)
			{
				Debug.Log("Unloading " + item2 + ".  No longer needed.");
				ABM.Instance.unloadAssetBundle(item2);
			}
			Resources.UnloadUnusedAssets();
		}
	}

	private void OnDisable()
	{
	}

	/// <summary>
	/// Unity runs this as a coroutine after Awake; the loading bar goes 0 to 0.9 during the
	/// download, then 0.98, then 1.
	/// </summary>
	private IEnumerator Start()
	{
		loadedAssetNames.Clear();
		Singleton<LoadingManager>.Instance.progress = 0f;
		// Without the start scene having run, the battle goes back to StartScene unless it is a
		// battle test.
		if (!BlitzHelper.startSceneRan && !BattleInitData.isBattleTest)
		{
			SceneManager.LoadScene("StartScene");
			yield break;
		}
		ELog.startTimer("BattleManager Start()");
		ELog.startTimer("BattleManager preload asset bundles");

		// Pre cache the bundles we need
		HashSet<string> assetBundlesToDownload = new HashSet<string>
		{
			"bindata",
			"fx",
			"sprite_shared_ui",
			"shared_ui",
			"sprite_storyavatar_bundle",
			"sprite_hero_bundle",
			"sprite_property_bundle",
			"sprite_skill_bundle",
			"sprite_status_bundle",
			"sprite_background_bundle",
			"sprite_itemandcurrency_bundle",
			"sprite_pet_bundle",
			"sprite_healthbars_bundle",
			"shared_menus_battle"
		};
		// Prefab names that are mapped to bundle names below and merged into the fixed shared
		// bundle set.
		List<string> prefabsToDownload = new List<string>();

		int mapID = BattleInitData.mapID;
		MapDB.MapItem mi = MapDB.getMap(mapID);
		prefabsToDownload.Add(mi.assetName);
		if (!loadedAssetNames.Contains(mi.assetName))
		{
			loadedAssetNames.Add(mi.assetName);
		}

		// Heroes plus all enemy waves flattened, so the assets for every wave are downloaded
		// before the battle starts.
		foreach (Character character in BattleInitData.heroes.Concat(BattleInitData.enemies.SelectMany((Character[] x) => x).ToList()))
		{
			prefabsToDownload.Add(character.resourceName);
			loadedAssetNames.Add(character.resourceName);
			foreach (Skill skill in character.skills)
			{
				// An active skill without a controller is logged and skipped; passive skills pass
				// this check even without one.
				if (skill.controller == null && !skill.isPassive)
				{
					Debug.LogError("Active skill " + skill.skillID + " (" + skill.id + ") has a null controller.");
					continue;
				}
				prefabsToDownload.Add(skill.controller);
				loadedAssetNames.Add(skill.controller);
			}
		}
		// The HashSet merge drops bundles already named in the shared list.
		foreach (string assetBundleName in ABM.Instance.GetAssetBundleNamesForPrefabNames(prefabsToDownload, true))
		{
			assetBundlesToDownload.Add(assetBundleName);
		}

		// Download progress is scaled into 90% of the bar; halfway through the download, for
		// example, shows 0.45.
		yield return ABM.Instance.batchDownloadAssetBundlesCoroutine(assetBundlesToDownload.ToList(), delegate(float progress)
		{
			Singleton<LoadingManager>.Instance.progress = progress * 0.9f;
		});
		Singleton<LoadingManager>.Instance.progress = 0.9f;
		// Bundles are present now, so the sprite swapping held since Awake is released.
		SpriteSwapper.s_DelaySwap = false;

		ELog.endTimer("BattleManager preload asset bundles");

		// Independent setup of character manager & skill manager
		characterManager = new CharManager();
		characterManager.cs = new CharSetup();
		skillManager = SkillManager.createSkillManager();

		// The map is instantiated from its bundle unless it is already assigned; if loading fails,
		// map stays null and is passed to the setup calls as is.
		if (map == null)
		{
			GameObject goMap = ABM.Instance.loadAsset<GameObject>(mi.assetName);

			if (goMap != null)
			{
				GameObject go =  Instantiate(goMap) as GameObject;
				map = go.GetComponent<RailManager>();
				map.m_MapID = mapID;
			}
			else
			{
				Debug.Log("Couldn't load the map prefab for " + mi.name);
			}
		}

		// Make sure the static skill data is loaded
		Singleton<LoadingManager>.Instance.progress = 0.98f;
		// Static effect and skill data is loaded before any character setup runs.
		GSStaticData<GSEffectType>.EnsureLoadedFromBinary();
		GSStaticData<GSEffect>.EnsureLoadedFromBinary();
		GSStaticData<GSSkill>.EnsureLoadedFromBinary();

		// Independent setup of Heroes
		characterManager.setupHeroes(map, CharacterSetupError);

		// Separate enemy setup into each wave
		int groupNumber = 0;
		// Enemy groups are set up from 0 up to the first missing index, so a gap in the group
		// numbering hides every later group.
		while (characterManager.doesEnemyGroupExist(groupNumber))
		{
			characterManager.setupEnemies(map, groupNumber, CharacterSetupError);
			++groupNumber;
		}

		// Yields one frame after setup, before the loading screen is hidden.
		yield return null;
		Singleton<LoadingManager>.Instance.progress = 1f;
		Singleton<LoadingManager>.Instance.HideBigLoad(false);
		Singleton<AnalyticsManager>.Instance.area = "battle";

		battleUIManager.battleOptionsMenu.InitGameSpeed();
		// CharacterSetupError may have set battleCanceled during setup, before loadingComplete was
		// true, so the flee happens here.
		if (BattleInitData.battleCanceled)
		{
			battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
		}

		loadingComplete = true;

		// Waits until a main camera exists before switching audio and playing the opening story.
		while (Camera.main == null)
		{
			yield return null;
		}

		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.BATTLE);

		// The lookup uses group -1 with 0 before the first wave; startBattleGroup uses the wave
		// index with 0, and the wave-end paths use the wave index with 1.
		bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), -1, 0);
		if (hasStory)
		{
			yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), -1, 0)));
		}

		startBattle();
		ELog.endTimer("BattleManager Start()");

		yield break;
	}

	/// <summary>
	/// Heroes use formation row 0; an enemy uses its group index plus 1. An enemy in group 2, for
	/// example, uses row 3. The group is the first one holding a character with a matching unitID;
	/// if none matches, Vector3.zero is returned.
	/// </summary>
	public Vector3 GetFormationPosition(BattleCharacter battleCharacter)
	{
		if (battleCharacter.isHeroTeam)
		{
			return map.GetFormationPosition(0, battleCharacter.teamIndex);
		}
		else
		{
			var group = -1;
			foreach (var groupEntry in characterManager.enemies)
			{
				if (groupEntry.Value.Values.Any(x => x.character.unitID == battleCharacter.character.unitID))
				{
					group = groupEntry.Key;
					break;
				}
			}
			if (group >= 0)
			{
				// +1 for the hero team
				return map.GetFormationPosition(group + 1, battleCharacter.teamIndex);
			}
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Passed to hero and enemy setup; the popup's OK either flees a battle that has finished
	/// loading or leaves battleCanceled for Start to handle.
	/// </summary>
	private void CharacterSetupError(string error)
	{
		Debug.LogError("failed to set up characters: " + error);

		PopupManager.Instance().NewOkayPopup("Error Loading Characters", "Please retry this battle later.", delegate
		{
			if (loadingComplete)
			{
				battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
			}
			else
			{
				BattleInitData.battleCanceled = true;
			}
		});
	}

	private void startBattle()
	{
		characterManager.cs.LogStats();

		StartCoroutine(startBattleGroup(0));
	}

	/// <summary>
	/// Before the next wave starts, living heroes lose ChargeUp and any effect that renders them
	/// inactive, so neither carries over into that wave.
	/// </summary>
	private void groupFinished()
	{
		++currentGroup;
		// Take away buffer up/etc & remove charge up skill
		foreach (BattleCharacter heroChar in characterManager.heroes.Values)
		{
			if (!heroChar.character.isDead)
			{
				heroChar.character.RemoveEffect(EffectType.ChargeUp);

				heroChar.character.RemoveEffectsWhere(x => x.rendersInactive); 
			}
		}

		StartCoroutine(startBattleGroup(currentGroup));
	}

	/// <summary>
	/// Runs after the last wave's enemies die: waits for animations, then one second, then any
	/// post-wave story. Win audio and onBattleOver fire only if someone is subscribed.
	/// </summary>
	private IEnumerator battleDone()
	{
		while (WaitForAnimation.waiting)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		
		bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentGroup, 1);
		if (hasStory)
		{
			yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentGroup, 1)));
		}

		if (BattleManager.onBattleOver != null)
		{
			playBattleOverAudio(win: true);
			BattleManager.onBattleOver(true, defeatedEnemies);
		}
	}

	/// <summary>
	/// Runs one wave from arrival to its first turn; every yield below keeps the steps in order, so
	/// the turn loop only starts once movement, indicators, story and passives are done.
	/// </summary>
	private IEnumerator startBattleGroup(int groupNum)
	{
		if (isTutorialBattle || IntroTutorialManager.isIntroBattle)
		{
			// Analytics count waves from 1.
			Singleton<AnalyticsManager>.Instance.DoTutorialWave(BattleInitData.GetBattleID(), groupNum + 1);
		}

		// If there's a boss wave then intialize intro
		var isBossWave = map.IsBossWave(groupNum);
		if (isBossWave)
		{
			map.SetupBossIntro();
		}

		// Unhide all objects, loop is seperated so we can do all that stuff first
		foreach (BattleCharacter bChar in characterManager.getChars(groupNum))
		{
			// Only the enemies of this wave are activated; heroes are already active.
			if (!bChar.isHeroTeam)
			{
				bChar.gameObject.SetActive(true);
			}
		}

		// Remove anything we know we won't be needing
		CleanUpNotNeededAssetBundles();

		// Go through characters and show new skills or not
		foreach (BattleCharacter bChar in characterManager.getChars(groupNum))
		{
			// Don't show the "added skill" until the model is in view
			bChar.isFirstTurn = true;
		}

		// move everyone into position (including hopping enemies)
		var moveTime = 0f;
		// Stays 0 here, so moveWaitTime equals moveTime.
		var enemyInstantiaionDelay = 0f;

		// Hide all turn indicators and overheads, whatever they were before
		battleUIManager.hideAllOverheadPanels();

		characterManager.removeEffectsOnRoundOver();

		// First, move the heroes (which will be empty the first time)
		if (groupNum > 0)
		{
			// Later waves move the heroes forward; wave 0 starts the map scrolling instead.
			moveTime = characterManager.moveHeroesToNextGroup(map, groupNum);
		}
		else
		{
			// Start the map scrolling for the first time
			moveTime = map.StartMovement(1);
		}
		
		// Removes the previous wave's enemies; on wave 0 this passes -1.
		characterManager.removeEnemies(groupNum - 1);

		var waveIndicatorDuration = 1.5f;

		// We want to print the wave indicator after the move has started but before it's finished
		var moveWaitTime = moveTime - enemyInstantiaionDelay;
		// Times the 1.5 s indicator to end near the end of the move. A 4 s move, for example,
		// waits 2.5 s; moves shorter than 1.5 s do not wait.
		if (moveWaitTime - waveIndicatorDuration > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(moveWaitTime - waveIndicatorDuration);
		}

		// Wave number is 1-based, shown out of the total number of enemy waves.
		yield return StartCoroutine(battleUIManager.ShowWaveIndicator(BattleInitData.areaName, BattleInitData.levelName, groupNum + 1, BattleInitData.enemies.Count));
		if (BattleManager.onWaveStart != null)
		{
			onWaveStart(groupNum + 1);
		}

		// set cached values in battleUI
		battleUIManager.updateProgressText(groupNum);

		// The FIGHT banner is shown only on the first wave.
		if (groupNum == 0)
		{
			yield return StartCoroutine(battleUIManager.ShowBattleStartIndicator("FIGHT"));
		}

		// rotate the heroes into position
		var rotateTime = 0f;
		rotateTime = characterManager.rotateHeroes(map, groupNum);

		if (rotateTime > Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(rotateTime);
		}

		// Waits until all animations and any boss intro have finished.
		while (WaitForAnimation.waiting)
		{
			yield return null;
		}

		while (isBossWave && IntroManager.IsPlaying())
		{
			yield return null;
		}

		// Called with groupNum equal to currentGroup, so this is the pre-wave story for this wave.
		bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentGroup, 0);
		if (hasStory)
		{
			yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentGroup, 0)));
		}

		// Get characters that need passive skills
		IEnumerable<BattleCharacter> passivesNeedingAction;
		// Heroes' passives are applied only on the first wave; later waves add only the new
		// enemies.
		if (groupNum == 0)
		{
			passivesNeedingAction = GetHeroTeam().Concat(GetEnemyTeam());
		}
		else
		{
			passivesNeedingAction = GetEnemyTeam();
		}
		var needPassives = passivesNeedingAction.ToList();
		
		// Apply all passive skills and changes at the same time
		foreach (var bc in needPassives)
		{
			// All passives are applied before any are played, so stats are settled before the
			// sequential playback below.
			bc.ApplyPassives(false, true);
		}

		// Then play passives and stat/HP updates in intiative order
		foreach (var bc in needPassives)
		{
			yield return bc.PlayPassives();
		}

		// Turn order covers this wave's characters only.
		characterTurnManager.StartBattle(characterManager.getChars(currentGroup));
		StartCoroutine(initNextCharTurn());
	}

	/// <summary>
	/// Common end of every turn: runs turn-ending hooks, plays deaths, checks for a loss, then
	/// starts the next turn.
	/// </summary>
	public IEnumerator charActionDone()
	{
		currentState = BattleState.ACTION_DONE;
		characterTurnManager.activeCharacter.isFirstTurn = false;

		// Allow events to hook up any end results in a pre step, for example healing based on damaged taken
		foreach (BattleCharacter character in characterManager.getAvailableChars(currentGroup))
		{
			// Each available character's turn-ending hook runs in sequence before any death is
			// processed.
			yield return character.currentTurnEnding(characterTurnManager.activeCharacter);
		}

		var wait = 0f;
		var i = 0;
		// RemoveAt(i) followed by --i and ++i keeps i at 0, so the list is drained from the front
		// while wait keeps the longest Killed() time. Kills returning 0.8 and 1.2, for example,
		// wait 1.2 s.
		while (i < charactersKilledThisTurn.Count)
		{
			wait = Mathf.Max(charactersKilledThisTurn[i].Killed(), wait);
			charactersKilledThisTurn.RemoveAt(i);
			--i;
			++i;
		}

		if (wait > Util.EPSILON)
		{
			yield return new WaitForSeconds(wait);
		}

		// Remove dying char from the effects of everyone in the current group
		characterManager.removeEffectsFromDeadChars(currentGroup);

		// Only the heroes are checked here; a defeated enemy wave is detected in initNextCharTurn.
		if (characterManager.areAllHeroesDead())
		{
			if (BattleManager.onBattleOver != null)
			{
				playBattleOverAudio(win: false);
				BattleManager.onBattleOver(false, defeatedEnemies);
			}
			yield break;
		}

		StartCoroutine(initNextCharTurn());
	}

	/// <summary>
	/// Skipped in battle tests; otherwise polls each frame until the story popup's callback runs.
	/// </summary>
	private IEnumerator PlayStory(StoryDB.BattleStory story)
	{
		if (BattleInitData.isBattleTest)
		{
			yield break;
		}
		var storyComplete = false;
		PopupManager.Instance().NewStoryPopup(story, delegate
			{
				storyComplete = true;
			});

		while (!storyComplete)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Decides what happens at the start of each turn: end of battle, end of wave, a charged skill,
	/// a skipped turn, or a CPU or player action.
	/// </summary>
	private IEnumerator initNextCharTurn()
	{
		if (battleEnded)
		{
			foreach (BattleCharacter battleCharacter in characterManager.getChars(currentGroup))
			{
				if (battleCharacter != null)
				{
					Destroy(battleCharacter.gameObject);
				}
			}

			yield break;
		}

		// When the wave is cleared, the phase becomes TRANSITION; with no next group the battle is
		// won, otherwise any post-wave story plays before the next wave.
		if (characterManager.isEnemyGroupDead(currentGroup))
		{
			currentState = BattleState.TRANSITION;

			if (!characterManager.doesEnemyGroupExist(currentGroup + 1))
			{
				StartCoroutine(battleDone());
			}
			else
			{
				bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentGroup, 1);
				if (hasStory)
				{
					yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentGroup, 1)));
				}

				groupFinished();
			}

			yield break;
		}

		// Every available character is told which character's turn is starting.
		characterTurnManager.StartNextTurn();
		foreach (BattleCharacter character in characterManager.getAvailableChars(currentGroup))
		{
			yield return character.newTurnStarting(characterTurnManager.activeCharacter);
		}

		// A character holding ChargeUp fires its stored skill, which ends the turn through
		// startCharAction; if FinishChargedSkill returns false, the normal turn continues.
		if (characterTurnManager.activeCharacter.character.HasEffect(EffectType.ChargeUp)
			&& FinishChargedSkill(characterTurnManager.activeCharacter))
		{
			yield break;
		} 

		// A dead actor's turn is skipped and the loop moves to the next character.
		if (characterTurnManager.activeCharacter.character.isDead)
		{
			characterTurnManager.activeCharacter.isFirstTurn = false;
			StartCoroutine(initNextCharTurn());
		} 
		else if (characterTurnManager.activeCharacter.character.IsRenderedInactive())
		{
			StartCoroutine(charActionDone());
		}
		else
		{
			while (characterTurnManager.activeCharacter.battleChar.IsHiding())
			{
				yield return null;
			}

			characterManager.SetTargettingColors(characterTurnManager.activeCharacter, currentGroup);
			
			DialogueManager.Get().TurnStarting();
			isHeroesTurn = characterTurnManager.activeCharacter.isHeroTeam;
			// Starts the timer and flag that Update watches; both CPU paths wait on them before
			// the AI acts.
			StartSelectAnimation();
			if (!isHeroesTurn)
			{
				currentState = BattleState.CPU_SKILL_SELECTION;
				yield return WaitForSelectAnimation();
				characterTurnManager.activeCharacter.cpuController.startCPUTurn();	// Automated AI Selection
			}
			else if (menu_BattleOptions.IsAutoBattleOn())
			{
				currentState = BattleState.CPU_SKILL_SELECTION;
				yield return WaitForSelectAnimation();
				characterTurnManager.activeCharacter.cpuController.startCPUTurn();
			}
			else
			{
				// The player's turn waits here for input: charClicked or UseSkill continues it.
				currentState = BattleState.PLAYER_SKILL_SELECTION;
				battleUIManager.initSkillMenu(characterTurnManager.activeCharacter.activeSkills, characterTurnManager.activeCharacter.character);	// Player Skill Selection Only
			}
		}
	}

	/// <summary>
	/// Starts the wait that Update ends.
	/// </summary>
	private void StartSelectAnimation()
	{
		characterTurnManager.activeCharacter.battleChar.TriggerAnimatorSelect();
		playingSelectAnimation = true;
		selectTimer = 0f;
	}

	private IEnumerator WaitForSelectAnimation()
	{
		while (playingSelectAnimation)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Targets come from the active character's selectedSkill, while the skill parameter only sets
	/// the indicator mode and the taunt check. For a single-target enemy skill, the first Taunt
	/// effect on each candidate plays its looping FX and is tracked; any other skill clears that
	/// FX.
	/// </summary>
	public List<BattleCharacter> setupTargetIndicators(Character character, Skill skill)
	{
		possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(characterTurnManager.activeCharacter, characterTurnManager.activeCharacter.selectedSkill));
		characterManager.UpdateValidTargets();
		characterTurnManager.indicatorManager.addTargetIndicators(possibleTargets, character, skillManager.m_TargetedCharacter, skill.numTargets != 1);

		if (skill.targetType == SkillTargetType.Enemies 
			&& skill.numTargets == 1)
		{
			foreach (var bc in possibleTargets)
			{
				foreach (var effect in bc.character.GetAllEffects())
				{
					if (effect.type == EffectType.Taunt)
					{
						effect.caster.StartCoroutine(effect.PlayInAnimation(true));
						loopingFxEffects.Add(effect);
						break;
					}
				}
			}
		}
		else
		{
			ClearTauntFX();
		}

		return possibleTargets;
	}

	/// <summary>
	/// Uses the first ChargeUp effect. It returns false with no effect or no valid targets; if the
	/// stored target is no longer valid, it picks a random one, since the int Random.Range excludes
	/// its upper bound.
	/// </summary>
	public bool FinishChargedSkill(BattleCharacter battleCharacter)
	{
		var chargeUps = battleCharacter.character.GetEffectsOfType(EffectType.ChargeUp);
		if (chargeUps.Count == 0)
		{
			Debug.LogError(
				this.gameObject.name + "." + this.GetType().Name +
				".FinishChargedSkill: Trying to finish a charged skill with no charge up effect.");
			return false;
		}
		var charge = (ChargeUpEffect)chargeUps[0];

		var targets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(battleCharacter, charge.chargeUpSkill));
		if (targets.Count <= 0)
		{
			return false;
		}
		if (!targets.Contains(charge.target))
		{
			charge.target = targets[UnityEngine.Random.Range(0, targets.Count)];
		}

		UseSkill(battleCharacter, charge.target, charge.chargeUpSkill);
		
		return true;
	}
	
	/// <summary>
	/// endTurn false leaves ending the turn to the caller.
	/// </summary>
	public void UseSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, bool endTurn = true)
	{
		StartCoroutine(startCharAction(battleCharacter, target, skill, endTurn));
	}

	public void SkipTurn()
	{
		StartCoroutine(charActionDone());
	}
	
	/// <summary>
	/// Runs each skill in skill.sequence with a 2 s gap between them. The basic attack gets no
	/// activation banner, and targeting and menus are cleared before each skill.
	/// </summary>
	public IEnumerator startCharAction(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, bool endTurn = true)
	{
		currentState = BattleState.ACTION_IN_PROGRESS;
		var firstSkill = true;
		foreach (var sequenceSkill in skill.sequence)
		{
			if (!firstSkill)
			{
				yield return new WaitForSeconds(2f);
			}
			firstSkill = false;

			if (sequenceSkill != battleCharacter.character.attackSkill)
			{
				battleUIManager.ShowSkillActivation(sequenceSkill);
			}
			possibleTargets = null;
			characterManager.UpdateValidTargets();
			//clear all fx where there is a taunt
			
			ClearTauntFX();

			characterTurnManager.indicatorManager.hideTurnIndicator();
			characterTurnManager.indicatorManager.hideTargetIndicators();
			battleUIManager.hideSkillMenu();
			battleUIManager.clearBottomBar();
			battleUIManager.minimizeOverheadPanels();

			yield return skillManager.startSkill(battleCharacter, target, sequenceSkill, this);	// will wait until skill animations done
		}

		if (endTurn)
		{
			StartCoroutine(charActionDone());
		}
	}

	/// <summary>
	/// Taunt effects whose looping FX setupTargetIndicators started; ClearTauntFX stops them and
	/// empties the list.
	/// </summary>
	private List<Effect> loopingFxEffects = new List<Effect>();
	public void ClearTauntFX()
	{
		if (loopingFxEffects.Count > 0)
		{
			foreach (var effect in loopingFxEffects)
			{
				effect.StopInAnimation();
			}
			loopingFxEffects.Clear();
		}
	}

	/// <summary>
	/// Switches a pending player selection to the AI at once, without the select-animation wait.
	/// </summary>
	public void AutoBattleActivated()
	{
		if (currentState == BattleState.PLAYER_SKILL_SELECTION)
		{
			currentState = BattleState.CPU_SKILL_SELECTION;
			characterTurnManager.activeCharacter.cpuController.startCPUTurn();
		}
	}

	/// <summary>
	/// Taps are ignored with no skill manager, no current target, a tutorial block, or a tutorial
	/// lockSelectionClassID above 0 that the target's class does not match. A tap on another unit
	/// retargets; a second tap on the current target during player selection uses the selected
	/// skill.
	/// </summary>
	public void charClicked(BattleCharacter target)
	{
		if (skillManager == null)
		{
			return;
		}
		if (skillManager.m_TargetedCharacter == null)
		{
			return;
		}
		if (IntroTutorialManager.blockCharacterSelection)
		{
			return;
		}
		if (IntroTutorialManager.lockSelectionClassID > 0 && IntroTutorialManager.lockSelectionClassID != target.character.classID)
		{
			return;
		}

		if (BattleManager.onCharacterTapped != null)
		{
			onCharacterTapped(target);
		}

		if (skillManager.m_TargetedCharacter.character.unitID != target.character.unitID)
		{
			skillManager.m_TargetedCharacter = target;
			BattleUIManager.Instance().SetTarget(target, true);
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_ENEMY);
		}
		// Double click a character
		else if (currentState == BattleState.PLAYER_SKILL_SELECTION)
		{
			UseSkill(characterTurnManager.activeCharacter, target, characterTurnManager.activeCharacter.selectedSkill);
		}
	}

	public void OnCharacterKilled(BattleCharacter target)
	{
		defeatedEnemies.Add(target);
	}

	public List<BattleCharacter> GetHeroTeam()
	{
		return characterManager.heroes.Values.ToList();
	}

	/// <summary>
	/// Returns only the current wave's enemies, or an empty list when the enemy groups are null.
	/// </summary>
	public List<BattleCharacter> GetEnemyTeam()
	{
		if (characterManager.enemies == null)
		{
			return new List<BattleCharacter>();
		}
		return characterManager.enemies[currentGroup].Values.ToList();
	}

	private void Update()
	{
		// The select wait ends when the phase leaves selection, when the animator reaches a listed
		// state, or after 2 s; an animator that never reaches those states releases the AI after
		// about 2 s.
		if (playingSelectAnimation)
		{
			selectTimer += Time.deltaTime;
			if (currentState != BattleState.CPU_SKILL_SELECTION && currentState != BattleState.PLAYER_SKILL_SELECTION)
			{
				playingSelectAnimation = false;
			}
			if (HASHED_SELECT_STATE_NAMES.Contains(characterTurnManager.activeCharacter.battleChar.GetAnimatorCurrentStateHash()))
			{
				playingSelectAnimation = false;
			}
			if (selectTimer > BattleManager.FAIL_SAFE_SELECT_WAIT_TIME)
			{
				playingSelectAnimation = false;
			}
		}
		
		// Runs every frame once the character manager exists.
		if (characterManager != null)
		{
			characterManager.CleanUpPreviousWaves(currentGroup);
		}
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The intro tutorial: its state, read by menus and battles, and the prefab that StartScene hands the
/// game to once the player is logged in. A new player plays the tutorial data's intro first, which finishes the
/// tutorial; a player whose tutorial is done goes on to the Village.
/// </summary>
public class IntroTutorialManager : MonoBehaviour
{
	/// <summary>
	/// The conditional tutorials that play once when the player first reaches a feature.
	/// </summary>
	public enum ConditionalTutType
	{
		SKILL_GEM,
		PRE_CAER_PROPERTY,
		HARDMODE,
		SLOT4UNLOCK,
		SUMMONER_REVIEW
	}

	/// <summary>
	/// The key that the server holds once the intro tutorial is finished.
	/// </summary>
	public const int KEY_TUTORIAL_END_1 = 900;

	/// <summary>
	/// The keys of the tutorial checkpoints, checkpoint N at index N (index 0 is unused).
	/// </summary>
	public static readonly int[] checkpointKeys = { 0, 901, 902, 903, 904, 905, 906, 907, 908, 909, 910 };

	public static IntroTutorialManager Instance;

	public static bool isTutorial = false;
	public static bool isIntroBattle = false;
	public static bool isShowingLevelUp = false;
	public static bool pendingConditionalCheck = false;
	public static bool missionSelected = false;
	public static bool freeMapControl = false;
	public static bool tutorialStepPetUpgraded = false;
	public static bool tutorialTrueStrike = false;
	public static bool blockCharacterSelection = false;
	public static bool hideAutoSkillDescription = false;
	public static int lockSelectionClassID = 0;
	public static int checkpointsCleared = 0;

	/// <summary>
	/// The hero classes that the player may pick while the tutorial runs.
	/// </summary>
	public static List<int> availableClasses = new List<int>();

	/// <summary>
	/// Battle stories that the tutorial queued; each plays once (DB.StoryDB takes them out).
	/// </summary>
	public static List<DB.StoryDB.BattleStory> queuedBattleStories = new List<DB.StoryDB.BattleStory>();

	private HashSet<ConditionalTutType> pendingConditionalTutorials = new HashSet<ConditionalTutType>();

	/// <summary>
	/// How many checkpoints in a row the player has cleared (the dev override TUTORIAL_PROGRESS_KEY when
	/// nobody is logged in).
	/// </summary>
	public static int GetIntroTutorialProgress()
	{
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.keys == null)
		{
			return PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
		}
		int progress = 0;
		for (int i = 1; i < checkpointKeys.Length; i++)
		{
			if (!BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[i]))
			{
				break;
			}
			progress = i;
		}
		return progress;
	}

	private void Awake()
	{
		// StartScene hands over to a new intro each time it runs: the newest takes over from one left behind.
		if (Instance != null && Instance != this)
		{
			Destroy(Instance.gameObject);
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator Start()
	{
		// StartScene finishes its once-off set-up before the intro takes over.
		while (!BlitzHelper.startSceneRan)
		{
			yield return null;
		}

		checkpointsCleared = GetIntroTutorialProgress();
		isTutorial = !BlitzHelper.currentUser.keys.ContainsKey(KEY_TUTORIAL_END_1);
		Debug.Log("IntroTutorialManager: tutorial " + (isTutorial ? "running, checkpoints cleared: " + checkpointsCleared : "done"));

		if (isTutorial)
		{
			yield return TutorialDataReady();
			if (TutorialData.Instance.introSequence != null)
			{
				yield return PlaySequence(TutorialData.Instance.introSequence);
			}
			// the server keeps the key that ends the tutorial; the game has left it
			TutorialProgressManager.tutorialCompleted();
			isTutorial = false;
		}

		ELog.startTimer("villageLoad");
		SceneManager.LoadScene("Village");
	}

	/// <summary>
	/// Asks for the conditional tutorial of the given type; it waits until ConditionalTutorialsCheck
	/// finds the player free (not in the intro tutorial, no level-up showing).
	/// </summary>
	public void ForceConditionalTutorialCheck(ConditionalTutType type)
	{
		pendingConditionalTutorials.Add(type);
		ConditionalTutorialsCheck();
	}

	/// <summary>
	/// Starts the conditional tutorials that are waiting, each once per player, one at a time: the tutorial data's
	/// sequence for the type, once the feature it shows is open.
	/// </summary>
	public void ConditionalTutorialsCheck()
	{
		pendingConditionalCheck = false;
		if (isTutorial || isShowingLevelUp)
		{
			return;
		}
		foreach (ConditionalTutType type in pendingConditionalTutorials)
		{
			string seenKey = ConditionalTutorialSeenKey(type);
			if (BlitzPlayerPrefs.HasKey(seenKey) || !ConditionalTutorialOpen(type))
			{
				continue;
			}
			BlitzPlayerPrefs.SetInt(seenKey, 1);
			Debug.Log("IntroTutorialManager: conditional tutorial " + type + " reached");
			StartCoroutine(PlayConditionalTutorial(type));
			break;
		}
		pendingConditionalTutorials.RemoveWhere(type => BlitzPlayerPrefs.HasKey(ConditionalTutorialSeenKey(type)));
	}

	/// <summary>
	/// The player's key that marks the conditional tutorial as seen.
	/// </summary>
	private static string ConditionalTutorialSeenKey(ConditionalTutType type)
	{
		return "CONDITIONAL_TUTORIAL_SEEN_" + type + "_" + BlitzHelper.currentUser.ID;
	}

	/// <summary>
	/// Whether the feature that the conditional tutorial shows is open to the player.
	/// </summary>
	private static bool ConditionalTutorialOpen(ConditionalTutType type)
	{
		if (type == ConditionalTutType.SLOT4UNLOCK)
		{
			return BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("fourth slot");
		}
		return true;
	}

	/// <summary>
	/// Waits for the tutorial data, which loads once.
	/// </summary>
	private static IEnumerator TutorialDataReady()
	{
		if (!TutorialData.Instance.initialized)
		{
			TutorialData.Instance.init();
		}
		while (!TutorialData.Instance.initialized)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Plays the type's sequence in the tutorial data.
	/// </summary>
	private IEnumerator PlayConditionalTutorial(ConditionalTutType type)
	{
		yield return TutorialDataReady();
		TutorialData data = TutorialData.Instance;
		List<string> sequence = type == ConditionalTutType.HARDMODE ? data.hardmode : type == ConditionalTutType.SLOT4UNLOCK ? data.slot4unlock
			: type == ConditionalTutType.SUMMONER_REVIEW ? data.summonerReview : type == ConditionalTutType.SKILL_GEM ? data.skillGemSequence : data.preCaerProperties;
		if (sequence == null)
		{
			yield break;
		}
		yield return PlaySequence(sequence);
	}

	/// <summary>
	/// Plays the steps of a sequence of the tutorial data, the player in the tutorial meanwhile: while a step shows its story,
	/// only the UI types that it allows are enabled and its focus glows.
	/// </summary>
	private IEnumerator PlaySequence(List<string> sequence)
	{
		TutorialData data = TutorialData.Instance;
		isTutorial = true;
		foreach (string stepID in sequence)
		{
			TutorialStep step = data.steps[stepID];
			UITutorialStateHandler.s_DefaultState = step.allowedUIButtons != null ? UITutorialStateHandler.State.Disabled : UITutorialStateHandler.State.None;
			foreach (UITutorialStateHandler.UIType uiType in System.Enum.GetValues(typeof(UITutorialStateHandler.UIType)))
			{
				UITutorialStateHandler.SetEnabled(uiType, step.allowedUIButtons == null || System.Array.IndexOf(step.allowedUIButtons, uiType) >= 0, true);
			}
			if (!string.IsNullOrEmpty(step.glowFocus))
			{
				UITutorialStateHandler.SetGlowing((UITutorialStateHandler.UIType)System.Enum.Parse(typeof(UITutorialStateHandler.UIType), step.glowFocus), true);
			}
			if (step.story != null)
			{
				bool storyDone = false;
				PopupManager.Instance().NewStoryPopup(new DB.StoryDB.BattleStory(0, 0, step.storyGroup, step.storySpawnOn, 0, 0, step.story.ToArray()), () => storyDone = true);
				while (!storyDone)
				{
					yield return null;
				}
			}
			if (!string.IsNullOrEmpty(step.glowFocus))
			{
				UITutorialStateHandler.SetGlowing((UITutorialStateHandler.UIType)System.Enum.Parse(typeof(UITutorialStateHandler.UIType), step.glowFocus), false);
			}
		}
		UITutorialStateHandler.s_DefaultState = UITutorialStateHandler.State.None;
		foreach (UITutorialStateHandler.UIType uiType in System.Enum.GetValues(typeof(UITutorialStateHandler.UIType)))
		{
			UITutorialStateHandler.SetEnabled(uiType, true, true);
		}
		isTutorial = false;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}

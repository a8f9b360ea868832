/*
 * Data shapes for the tutorial, filled by Newtonsoft deserialization. `TutorialData` holds named
 * step-id sequences and a dictionary of `TutorialStep` by id, and each step carries text, prefab,
 * battle, UI-restriction and arrow settings. A static instance is replaced by `init`, either at
 * once from a passed JSON string or later from a local JSON file, and the new object gets
 * `initialized` set.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;


public class TutorialUnit
{
	public int classID;
	public int level;
	public bool ascended;
}

public class TutorialStep
{
	public string id;
	public string type;

	public int storyGroup;
	public int storySpawnOn;
	public List<StoryDB.BattleStoryEntry> story;
	public List<string> texts;
	public float duration;
	public float nonSkipableDuration;
	public List<string> playerCharacters;

	public string prefab;
	/// <summary>
	/// Newtonsoft keeps initializer values for fields the JSON omits, so this defaults to true.
	/// </summary>
	public bool showVillageHud = true;
	public float prefabScale;

	public int mapID;
	public int battleID;
	public int forceMissionIndex;

	public string specialAction;
	public string glowFocus;

	public Vector3 position;

	public Vector3 targetPosition;

	public TutorialCharacter tutorialCharacter;
	public int heroPieceQuantity;

	public Dictionary<int, int> loot;


	public bool useHeroPicker;

	public int stepNumber;


	/// <summary>
	/// Defaults to normal speed when the JSON leaves it out.
	/// </summary>
	public float prefabTimescale = 1f;
	public bool blackoutAfter = false;
	public UITutorialStateHandler.UIType[] allowedUIButtons;

	public TipArrowData tipArrowData = null;

	/// <summary>
	/// Rebuilt from `tutorialCharacter` on every read, so `tutorialCharacter` must be set.
	/// </summary>
	public Character character
	{
		get
		{
			return characterFromTutorialCharacter(tutorialCharacter);
		}
	}

	private Character characterFromTutorialCharacter(TutorialCharacter tutorialCharacter)
	{
		GSCharacter dbChar = GSStaticData<GSCharacter>.ByID(tutorialCharacter.characterId);
		// The configured level is turned into total experience for the character's rarity, because
		// the Character is built from experience. Rank is copied afterwards.
		int experience = GSLevelExperience.total(tutorialCharacter.level, dbChar.rarity);
		Character character = Character.FromCharacter(dbChar, experience);
		character.rank = tutorialCharacter.rank;
		return character;
	}
}

public class TipArrowData
{
	public string arrowText;
	public Vector2 arrowAnchorMin = new Vector2();
	public Vector2 arrowAnchorMax = new Vector2();
	public Vector2 arrowAnchorPivot = new Vector2();
	public Vector2 arrowAnchorPos = new Vector2();
	public Vector2 arrowTextAnchoredPos = new Vector2();


	/// <summary>
	/// This is the only constructor, so Newtonsoft calls it and matches JSON keys to parameter
	/// names.
	/// </summary>
	public TipArrowData(Vector2 arrowAnchorMin, Vector2 arrowAnchorMax, Vector2 arrowAnchorPivot, Vector2 arrowAnchorPos, Vector2 arrowTextAnchoredPos, string arrowText)
	{
		this.arrowAnchorMin = arrowAnchorMin;
		this.arrowAnchorMax = arrowAnchorMax;
		this.arrowAnchorPivot = arrowAnchorPivot;
		this.arrowAnchorPos = arrowAnchorPos;
		this.arrowTextAnchoredPos = arrowTextAnchoredPos;
		this.arrowText = arrowText;

	}
}

public class TutorialCharacter
{
	public string characterId;
	/// <summary>
	/// Rank and level are 1 when the JSON omits them.
	/// </summary>
	public int rank = 1;
	public int level = 1;
}

public class TutorialData
{
	public float timescale;
	public string firstBattleStep;
	public Dictionary<string, TutorialStep> steps;
	public List<string> introSequence;
	public List<string> rankupSequence;
	public List<string> petSequence;
	public List<string> firstDefeatSequence;

	public List<string> arenaStartSequence;
	public List<string> arenaEndSequence;
	public List<string> arenaPostFirstBattle;
	public List<string> skillGemSequence;
	public List<string> preCaerProperties;
	public List<string> hardmode;
	public List<string> slot4unlock;
	public List<string> summonerReview;
	// not exposed in initializer so we know when intialization is done
	public bool initialized;
	private static System.Action<string> awl;

	/// <summary>
	/// Starts as an empty instance, so `Instance` is never null but has null steps and sequences
	/// until `init` finishes.
	/// </summary>
	private static TutorialData m_Instance = new TutorialData();

	public static TutorialData Instance
	{
		get
		{
			return m_Instance;
		}
	}

	/// <summary>
	/// `init` replaces the static field instead of filling the object it is called on, so callers
	/// must re-read `Instance`. With `remoteJson` the swap happens before returning; otherwise it
	/// happens later in the callback, and callers should wait for `initialized`.
	/// </summary>
	public void init(string remoteJson = null)
	{
	    
		if (remoteJson != null)
		{
			m_Instance = Newtonsoft.Json.JsonConvert.DeserializeObject<TutorialData>(remoteJson);
			m_Instance.initialized = true;
			Debug.Log("remote tutorial data used");
		}
		else
		{
			// The file name is "tutorial" plus `GetABTutorialGroup()`, so a current user is
			// required.
			Singleton<JSONManager>.Instance.getJSONAsync("tutorial" + BlitzHelper.currentUser.GetABTutorialGroup(), json =>
			{
				m_Instance = Newtonsoft.Json.JsonConvert.DeserializeObject<TutorialData>(json);
				m_Instance.initialized = true;
				Debug.Log("local tutorial data used");
			});	
		}

	}
}

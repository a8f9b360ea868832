/*
 * Stores battle dialogue lines, each tagged with the speaking class, a dialogue type, a weight and
 * optional requirements on hero level, map, ally or enemy class, and ally or enemy race. The
 * constructor turns string references into numeric IDs and leaves -1 wherever a lookup returns
 * null. Init groups every loaded entry into a shared static index, first by class ID and then by
 * type. GetCharacterDialogueOptions builds that index on first use, then filters the speaker's
 * bucket through one of two DialogueIsAvailable overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class GSDialogue : GSStaticData<GSDialogue>, IEquatable<GSDialogue>
{
	public enum DialogueType {
		None,
		BattleCry,
		BattleCryComeback,
		Idle,
		Wounded,
		Insult,
		JoinInsult,
		Comeback,
		ThankYou,
		YoureWelcome,
		TransitionComment,
		TransitionResponse,
		PreBattleSelection,
	}

	public static readonly DialogueType[] NEGATIVE_RESPONSES = new DialogueType[]{
		DialogueType.BattleCryComeback,
		DialogueType.Comeback
	};

	public DialogueType m_Type;
	/// <summary>
	/// Set from id.GetHashCode() in the constructor, and Equals compares only this value, so two
	/// entries count as equal when their ids hash alike.
	/// </summary>
	public int m_IDHash = -1;
	/// <summary>
	/// Stays -1 when the character lookup fails, and Init then files the entry under key -1, where
	/// no speaker's class lookup will normally reach it.
	/// </summary>
	public int m_ClassID = -1;
	public string m_Text = string.Empty;
	public float m_Weight = 1.0f;
	/// <summary>
	/// For the level, map and class fields, -1 or any value up to 0 means no requirement, because
	/// the availability checks only apply when the value is above 0.
	/// </summary>
	public int m_RequiredHeroLevel = -1;
	public int m_RequiredMapID = -1;
	public int m_RequiredPartyClassID = -1;
	public int m_RequiredEnemyClassID = -1;
	/// <summary>
	/// An empty or null race string means no requirement.
	/// </summary>
	public string m_RequiredPartyRace = string.Empty;
	public string m_RequiredEnemyRace = string.Empty;

	/// <summary>
	/// Maps class ID to dialogue type to entries. It is null until Init runs.
	/// </summary>
	static Dictionary<int, Dictionary<DialogueType, List<GSDialogue>>> s_DialogueOptions = null;

	/// <summary>
	/// Creates a dialogue option.
	/// </summary>
	public GSDialogue(string id, string characterID, DialogueType type, string text, float weight, int reqHeroLevel, string reqArea, string reqPartyClass, string reqEnemyClass, string reqPartyRace, string reqEnemyRace)
	{
		GSCharacter character = GSStaticData<GSCharacter>.ByID(characterID);
		GSCharacter reqClass = GSStaticData<GSCharacter>.ByID(reqPartyClass);
		GSCharacter reqEnemy = GSStaticData<GSCharacter>.ByID(reqEnemyClass);
		var map = DB.MapDB.getMap(reqArea);

		this.id = id;
		this.m_IDHash = id.GetHashCode();
		if (character != null) this.m_ClassID = character.classID;
		this.m_Type = type;
		this.m_Text = text;
		// Negative weights are clamped to zero, so a weight of -2 becomes 0.
		this.m_Weight = Mathf.Max(weight, 0.0f);
		this.m_RequiredHeroLevel = reqHeroLevel;
		// When reqArea does not resolve to a map, the map ID stays -1 and the map check is
		// skipped.
		if (map != null) this.m_RequiredMapID = map.ID;
		if (reqClass != null) this.m_RequiredPartyClassID = reqClass.classID;
		if (reqEnemy != null) this.m_RequiredEnemyClassID = reqEnemy.classID;
		this.m_RequiredPartyRace = reqPartyRace;
		this.m_RequiredEnemyRace = reqEnemyRace;
	}

	public static void Init()
	{
		// Rebuilds the index from scratch, so calling Init again picks up the current contents of
		// data.
		s_DialogueOptions = new Dictionary<int, Dictionary<DialogueType, List<GSDialogue>>>();

		foreach (GSDialogue d in data.Values)
		{
			if (!s_DialogueOptions.ContainsKey(d.m_ClassID))
				s_DialogueOptions.Add(d.m_ClassID, new Dictionary<DialogueType, List<GSDialogue>>());

			if (!s_DialogueOptions[d.m_ClassID].ContainsKey(d.m_Type))
				s_DialogueOptions[d.m_ClassID].Add(d.m_Type, new List<GSDialogue>());

			// Within each list, entries keep the order in which data.Values enumerates them.
			s_DialogueOptions[d.m_ClassID][d.m_Type].Add(d);
		}
	}

	/// <summary>
	/// Gets a list of possible dialogue options for the given parameters
	/// </summary>
	public static List<GSDialogue> GetCharacterDialogueOptions(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, DialogueType type)
	{
		// The index is built lazily on the first query.
		if (s_DialogueOptions == null) Init();

		List<GSDialogue> results = new List<GSDialogue>();

		// An unknown class or type yields an empty list, not null.
		if (!s_DialogueOptions.ContainsKey(speakingCharacter.character.classID)) return results;
		if (!s_DialogueOptions[speakingCharacter.character.classID].ContainsKey(type)) return results;

		// Without an associated character, options are checked against the live battle roster.
		// With one, only that character is tested against the party and enemy requirements.
		foreach (GSDialogue option in s_DialogueOptions[speakingCharacter.character.classID][type])
		{
			// skip options whose conditions aren't met
			if (associatedCharacter == null && !DialogueIsAvailable(option, speakingCharacter))
			{
				continue;
			}
			else if (associatedCharacter != null && !DialogueIsAvailable(option, speakingCharacter, associatedCharacter))
			{
				continue;
			}

			results.Add(option);
		}

		return results;
	}

	/// <summary>
	/// Determines whether the given dialogue option is avilable for use in the current context
	/// </summary>
	public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter)
	{
		// For example, with a required level of 5, a speaker at level 4 is rejected and one at
		// level 5 passes.
		if (dialogueOption.m_RequiredHeroLevel > 0 && dialogueOption.m_RequiredHeroLevel > speakingCharacter.character.level)
		{
			return false;
		}

		if (dialogueOption.m_RequiredMapID > 0 && dialogueOption.m_RequiredMapID != BattleInitData.mapID)
		{
			return false;
		}

		// these are checks we sometimes should run outside of a battle...
		if (BattleManager.Instance() != null)
		{
			// When no BattleManager instance exists, the party and enemy checks below are skipped,
			// so options with only those requirements pass.
			int currentGroup = BattleManager.Instance().currentGroup;

			// The requirement is met when any ally of the speaker in the current group has the
			// required class.
			if (dialogueOption.m_RequiredPartyClassID > 0 && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentGroup, x => x.character.classID == dialogueOption.m_RequiredPartyClassID))
			{
				return false;
			}

			if (dialogueOption.m_RequiredEnemyClassID > 0 && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentGroup, x => x.character.classID == dialogueOption.m_RequiredEnemyClassID))
			{
				return false;
			}

			if (!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentGroup, x => x.character.race == dialogueOption.m_RequiredPartyRace))
			{
				return false;
			}

			if (!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentGroup, x => x.character.race == dialogueOption.m_RequiredEnemyRace))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Determines whether the given dialogue option is avilable for use in the current context with an associated character.
	/// EX: Raihen Comeback "Your teammate's name" is a party member -- skip if the associated character isn't a party member.
	/// </summary>
	public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter, BattleCharacter associatedCharacter)
	{
		if (dialogueOption.m_RequiredHeroLevel > 0 && dialogueOption.m_RequiredHeroLevel > speakingCharacter.character.level)
		{
			return false;
		}

		if (dialogueOption.m_RequiredMapID > 0 && dialogueOption.m_RequiredMapID != BattleInitData.mapID)
		{
			return false;
		}
			
		// Party requirements only apply when the associated character is on the speaker's team.
		// For example, with a required party class of 3, an ally of class 7 is rejected, while an
		// enemy of class 7 passes this check.
		if (dialogueOption.m_RequiredPartyClassID > 0 && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam && associatedCharacter.character.classID != dialogueOption.m_RequiredPartyClassID)
		{
			return false;
		}

		if (dialogueOption.m_RequiredEnemyClassID > 0 && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam && associatedCharacter.character.classID != dialogueOption.m_RequiredEnemyClassID)
		{
			return false;
		}

		if (!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam && associatedCharacter.character.race != dialogueOption.m_RequiredPartyRace)
		{
			return false;
		}

		if (!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam && associatedCharacter.character.race != dialogueOption.m_RequiredEnemyRace)
		{
			return false;
		}

		return true;
	}

	public bool Equals(GSDialogue other)
	{
		// A null argument is never equal to this entry.
		if (other == null) return false;
		return m_IDHash == other.m_IDHash;
	}
}

/*
 * Chooses the Formation a side uses, from a ScriptableObject asset. Four static tables turn a unit
 * count of 1 to 5 into a PresetFormations value whose integer is an index into m_Formations,
 * picked by player or opponent and by main or boss. An opponent boss request first looks for a
 * per-map override in m_BossFormations before falling back to the count-based preset.
 */
using UnityEngine;
using System;

[Serializable]
public class FormationSettings : ScriptableObject
{
	[Serializable]
	public class BossFormation
	{
		public string m_Name = string.Empty;
		public int m_MapID = -1;
		public Formation m_OpponentFormation = new Formation();
	}

	/// <summary>
	/// The integer values are indexes into m_Formations, not declaration order; the highest is 20,
	/// so m_Formations needs 21 entries for every preset to resolve.
	/// </summary>
	public enum PresetFormations : int
	{
		Player_Main = 0,
		Player_Boss = 4,
		Opponent_Main = 1,
		Opponent_Boss = 2,
		Player_Main01 = 5,
		Player_Main02 = 6,
		Player_Main04 = 7,
		Player_Main05 = 8,
		Player_Boss01 = 9,
		Player_Boss02 = 10,
		Player_Boss04 = 11,
		Player_Boss05 = 12,
		Opponent_Main01 = 13,
		Opponent_Main02 = 14,
		Opponent_Main04 = 15,
		Opponent_Main05 = 16,
		Opponent_Boss01 = 17,
		Opponent_Boss02 = 18,
		Opponent_Boss04 = 19,
		Opponent_Boss05 = 20,
	}

	/// <summary>
	/// Slot i holds the preset for i+1 units, with the unsuffixed preset in the third slot: 3 units
	/// gives Player_Main, index 0.
	/// </summary>
	private static readonly PresetFormations[] PLAYER_MAIN_FORMATIONS = new PresetFormations[]
	{
		PresetFormations.Player_Main01,
		PresetFormations.Player_Main02,
		PresetFormations.Player_Main,
		PresetFormations.Player_Main04,
		PresetFormations.Player_Main05
	};

	private static readonly PresetFormations[] PLAYER_BOSS_FORMATIONS = new PresetFormations[]
	{
		PresetFormations.Player_Boss01,
		PresetFormations.Player_Boss02,
		PresetFormations.Player_Boss,
		PresetFormations.Player_Boss04,
		PresetFormations.Player_Boss05
	};

	private static readonly PresetFormations[] OPPONENT_MAIN_FORMATIONS = new PresetFormations[]
	{
		PresetFormations.Opponent_Main01,
		PresetFormations.Opponent_Main02,
		PresetFormations.Opponent_Main,
		PresetFormations.Opponent_Main04,
		PresetFormations.Opponent_Main05
	};

	private static readonly PresetFormations[] OPPONENT_BOSS_FORMATIONS = new PresetFormations[]
	{
		PresetFormations.Opponent_Boss01,
		PresetFormations.Opponent_Boss02,
		PresetFormations.Opponent_Boss,
		PresetFormations.Opponent_Boss04,
		PresetFormations.Opponent_Boss05
	};

	public AnimationCurve m_CharacterMotionCurve =
	    new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public Formation[] m_Formations = new Formation[0];
	public BossFormation[] m_BossFormations = new BossFormation[0];

	public Formation GetFormation(bool player, bool boss, int unitCount, int mapID)
	{
		// Returns null for a count of zero or less; counts above 5 index past the five-entry
		// tables.
		if (unitCount <= 0)
			return null;

		if (boss) {
			if (player) {
				return m_Formations[(int)PLAYER_BOSS_FORMATIONS[unitCount - 1]];
			}

			// Map overrides apply to the opponent only; a map with no entry falls through to the
			// count-based boss preset below.
			Formation bossFormation = GetBossFormation(player, mapID);
			if (bossFormation != null) {
				return bossFormation;
			}

			return m_Formations[(int)OPPONENT_BOSS_FORMATIONS[unitCount - 1]];
		}

		if (player) {
			return m_Formations[(int)PLAYER_MAIN_FORMATIONS[unitCount - 1]];
		}

		return m_Formations[(int)OPPONENT_MAIN_FORMATIONS[unitCount - 1]];
	}

	public Formation GetBossFormation(bool player, int mapID)
	{
		// Array.Find returns the first entry with this map ID, so later entries with the same ID
		// are ignored; no match yields null.
		BossFormation bossFormation = Array.Find(m_BossFormations, x => x.m_MapID == mapID);

		if (bossFormation == null) {
			return null;
		} else if (player) {
			return null;
		} else {
			return bossFormation.m_OpponentFormation;
		}
	}
}

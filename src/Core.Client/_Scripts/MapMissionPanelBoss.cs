/*
 * Extends the mission panel for boss battles. After the base setup it finds the battle's unit
 * flagged as boss, shows that character's boss image and names the mission after it. While the
 * battle is locked it greys and darkens the image and shows the undiscovered label.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapMissionPanelBoss : MapMissionPanel
{
	public SpriteSwapper bossImage;

	public Text bossUndiscovered;

	public MapMissionPanelBoss() : base()
	{
	}

	public override void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
	{
		base.SetUp(missionPicker, mission, index, missionSelectAction);
		GSCharacter boss = this.getBoss(mission);
		// The image stays hidden when there is no boss or the boss has no boss image.
		this.bossImage.gameObject.SetActive(boss != null && boss.imageBoss != null);
		if (boss != null)
		{
			if (boss.imageBoss != null)
			{
				this.bossImage.SetSprite(boss.imageBoss, false);
			}
			this.m_MissionName.text = "BOSS: " + boss.displayName + " " + boss.name;
		}
		bool unlocked = DB.BattleDB.BattleIsUnlocked(mission.m_BattleID);
		// Locked battles get greyscale plus the darkened tint; unlocked ones are full color with a
		// white tint.
		this.bossImage.GetComponent<UIDesaturater>().SetGreyscaled(!unlocked);
		this.bossImage.myImg.color = (unlocked ? Color.white : ColorConstants.bossDarkened);
		this.bossUndiscovered.gameObject.SetActive(!unlocked);
	}

	private GSCharacter getBoss(menu_Map.MapLocation.Mission mission)
	{
		int battleID = mission.m_BattleID;
		DB.BattleDB.BattleDBItem battle = DB.BattleDB.s_Battles.ContainsKey(battleID) ? DB.BattleDB.s_Battles[battleID] : null;
		if (battle == null)
		{
			return null;
		}
		// The first unit whose boss type is Boss is used, and null is returned when the battle has
		// none.
		DB.BattleDB.BattleUnitDBItem bossUnit = battle.units.FirstOrDefault((DB.BattleDB.BattleUnitDBItem x) => x.isBoss == BattleInitChar.BossType.Boss);
		if (bossUnit == null)
		{
			return null;
		}
		return GSCharacter.ByClassID(bossUnit.classID);
	}
}

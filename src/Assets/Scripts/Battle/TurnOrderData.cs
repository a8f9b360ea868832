/*
 * Turn-order entry that copies a battle character's team ID (0 for heroes, 1 for enemies), team
 * index and boss flag.
 */
using UnityEngine;

public class TurnOrderData {
	public int teamID;
	public int teamIndex;
	public bool isBoss;
	public BattleCharacter battleCharacter;

	public TurnOrderData(BattleCharacter battleCharacter)
	{
		this.teamID = battleCharacter.isHeroTeam ? 0 : 1;
		this.teamIndex = battleCharacter.teamIndex;
		this.isBoss = battleCharacter.character.isBoss;
		this.battleCharacter = battleCharacter;
	}
}

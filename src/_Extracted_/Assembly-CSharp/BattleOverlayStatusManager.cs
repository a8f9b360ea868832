/*
 * When the overlay is enabled, binds each available character of the current battle group to a
 * status bar in array order. It then places that bar over the character's overhead point,
 * projected onto the bar's top canvas, and clears every bar left over.
 */
using Core;
using UnityEngine;

public class BattleOverlayStatusManager : MonoBehaviour
{
	[SerializeField]
	private DMStatusBar[] m_StatusBars = new DMStatusBar[0];

	private void OnEnable()
	{
		BattleManager battleManager = BattleManager.Instance();
		int num = 0;
		foreach (BattleCharacter battleCharacter in battleManager.characterManager.getAvailableChars(battleManager.currentGroup))
		{
			this.m_StatusBars[num].SetBattleCharacter(battleCharacter);
			Canvas componentInHighestParent = Util.GetComponentInHighestParent<Canvas>(this.m_StatusBars[num].transform);
			Vector3 fixedOverheadPoint = battleCharacter.battleChar.GetFixedOverheadPoint(0f);
			this.m_StatusBars[num].transform.position = Util.ProjectOntoCanvas(fixedOverheadPoint, componentInHighestParent, 0f);
			// Lifts the bar 33 canvas units above the projected point. This runs after the
			// position is set, so the offset is applied to the new position.
			this.m_StatusBars[num].GetComponent<RectTransform>().anchoredPosition += Vector2.up * 33f;
			num++;
		}
		for (int i = num; i < this.m_StatusBars.Length; i++)
		{
			this.m_StatusBars[i].ClearBattleCharacter();
		}
	}
}

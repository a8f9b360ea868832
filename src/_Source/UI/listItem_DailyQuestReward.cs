/*
 * Holds one reward slot's icon, count label and tooltip for a quest cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_DailyQuestReward : MonoBehaviour {
	public SpriteSwapper rewardIcon;
	public Text rewardCountText;
	public TooltipButton m_Tooltip;
}

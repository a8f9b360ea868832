/*
 * Holds the Inspector references for one map difficulty button: its glow and lock visuals, the
 * clickable Button and a desaturation component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapDifficultyButton : MonoBehaviour
{
	public GameObject glowImg;

	public GameObject lockImg;

	public Button button;

	public UIDesaturater desaturator;

	public MapDifficultyButton() : base()
	{
	}
}

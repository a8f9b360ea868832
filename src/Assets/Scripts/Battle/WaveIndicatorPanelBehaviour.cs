/*
 * Banner for battle waves that starts hidden in Awake. ShowWaveMessage shows the area block and
 * first-wave text on wave 1, and the plain wave text on later waves.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveIndicatorPanelBehaviour : MonoBehaviour {
	public GameObject area;
	public Text areaText;
	public Text levelText;
	public Text fightText;

	public Text firstWaveText;
	public Text waveText;

	public Color fightColor;
	public Color waveColor;

	public void Awake ()
	{
		gameObject.SetActive (false);
	}

	public void ShowWaveMessage (string areaName, string levelName, int wave, int maxWaves)
	{
		// Wave numbers start at 1. Both texts read like "Wave 2/3", but only one of them is
		// visible at a time.
		bool isOnFirstWave = wave == 1;
		area.SetActive (isOnFirstWave);
		firstWaveText.gameObject.SetActive (isOnFirstWave);
		waveText.gameObject.SetActive (!isOnFirstWave);
		fightText.gameObject.SetActive (false);

		areaText.text = areaName;
		levelText.text = levelName;
		waveText.text = string.Format ("Wave {0}/{1}", wave, maxWaves);
		firstWaveText.text = string.Format ("Wave {0}/{1}", wave, maxWaves);
	}

	/// <summary>
	/// Hides the area and both wave texts so that only the fight text shows.
	/// </summary>
	public void ShowFightMessage ()
	{
		area.SetActive (false);
		waveText.gameObject.SetActive (false);
		firstWaveText.gameObject.SetActive (false);
		fightText.gameObject.SetActive (true);
	}
}

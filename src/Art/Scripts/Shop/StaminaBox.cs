/*
 * Polls StaminaManager every frame and shows "available/capacity" with floored values, rewriting
 * the text only when those values change. While stamina is below capacity, it also shows an m:ss
 * countdown to the next stamina point.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaBox : MonoBehaviour
{
	[SerializeField]
	private Text txtStam;
	[SerializeField]
	private Text txtStamTimer;

	private float staminaAvailable;
	private float staminaCapacity;

	private float previousAvailable = 0;
	private float previousSeconds = 0;
	private float previousCapacity = 0;

	void Update()
	{
		// With no current user, the values read on an earlier frame are shown again.
		if (BlitzHelper.currentUser != null)
		{
			staminaAvailable = Singleton<StaminaManager>.Instance.GetStamina();
			staminaCapacity = Singleton<StaminaManager>.Instance.GetStaminaMax();
		}

		float newVal = Mathf.Floor(staminaAvailable);
		float newCap = Mathf.Floor(staminaCapacity);
		if (previousAvailable != newVal || previousCapacity != newCap)
		{
			previousAvailable = newVal;
			previousCapacity = newCap;
			txtStam.text = newVal + "/" + newCap;
		}

		txtStamTimer.gameObject.SetActive(newVal < newCap);

		if(txtStamTimer.gameObject.activeSelf)
		{
			int timeDisplay = Mathf.CeilToInt(Singleton<StaminaManager>.Instance.GetSecondsUntilStamIncrease());
			if (previousSeconds != timeDisplay)
			{
				previousSeconds = timeDisplay;
				// The remaining seconds are rounded up first, so 124.2 seconds becomes 125 and
				// shows "2:05".
				int minutes = (timeDisplay % 3600) / 60;

				int sec = (int)timeDisplay % 60;
				txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, sec);
			}
		}
	}
}

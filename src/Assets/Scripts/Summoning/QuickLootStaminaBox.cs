/*
 * Shows quick-loot stamina as whole "current/max" and, while below max, an m:ss countdown to the
 * next point, polling QuickLootStaminaManager every frame and rewriting text only when the shown
 * values change.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickLootStaminaBox : MonoBehaviour
{
	[SerializeField] private Text txtStam;
	[SerializeField] private Text txtStamTimer;

	private float staminaAvailable;
	private float staminaCapacity;
	private float previousAvailable;
	private float previousCapacity;
	private float previousSeconds;
	
	void Update ()
	{
		// Without a current user, the last fetched values stay on display.
		if ( BlitzHelper.currentUser != null ) {
			this.staminaAvailable = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
			this.staminaCapacity = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStaminaMax();
		}

		var curr = Mathf.Floor( this.staminaAvailable );
		var max = Mathf.Floor( this.staminaCapacity );
		if ( previousAvailable != curr || previousCapacity != max ) {
			this.previousAvailable = curr;
			this.previousCapacity = max;
			this.txtStam.text = curr + "/" + max;
		}

		this.txtStamTimer.gameObject.SetActive( curr < max );

		if ( this.txtStamTimer.gameObject.activeSelf ) {
			// Rounded up so 0.2 seconds left shows as 0:01.
			int total_seconds = Mathf.CeilToInt( Singleton<QuickLootStaminaManager>.Instance.GetSecondsUntilQuickLootStamIncrease() );

			if ( previousSeconds != total_seconds ) {
				previousSeconds = total_seconds;
				// Hours are dropped: 3725 seconds gives 125 after the modulo, so the timer reads
				// "2:05".
				int minutes = (total_seconds % 3600) / 60;
				int seconds = total_seconds % 60;

				this.txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes,seconds);
			}
		}
	}
}

/*
 * Shows, enables or hides its object by comparing the current user's level with the level required
 * for `feature`. Buttons stay visible but lose interactivity and image raycasting, while other
 * objects are deactivated. It re-checks on enable and whenever the level-update event reports a
 * new level, and on Awake it destroys `goDestroyArr` once the feature is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelUnlock : MonoBehaviour
{
	public string feature;
	public GameObject[] goDestroyArr;

	public bool ShouldBeEnabled()
	{
		int level = GSLevelUnlock.ByFeature(feature);

		// With no current user this is false, so the object stays locked.
		return BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= level;
	}

	void UpdateState()
	{
		if (this.gameObject == null)
			return;
		if (this.gameObject.GetComponent<Button>() != null)
		{
			this.gameObject.GetComponent<Button>().interactable = ShouldBeEnabled();
			if (this.gameObject.GetComponent<Image>() != null)
				this.gameObject.GetComponent<Image>().raycastTarget = ShouldBeEnabled();
		}
		else
			this.gameObject.SetActive(ShouldBeEnabled());
	}

	// Use this for initialization
	void Awake()
	{
		LevelManager.OnLevelUpdate += LevelUpdated;

		if (goDestroyArr != null)
		{
			// The extra objects are removed only if the feature is already unlocked at Awake.
			// Clearing the array afterwards keeps later calls from touching destroyed entries.
			if (ShouldBeEnabled())
			{
				for (int i = 0; i < goDestroyArr.Length; i++)
				{
					if (goDestroyArr[i] != null)
					{
						Destroy(goDestroyArr[i]);
					}
				}
				goDestroyArr = null;
			}
		}


	}

	void LevelUpdated(bool newLevel)
	{
		if (newLevel)
		{
			UpdateState();
		}
	}

	void OnDestroy()
	{
		LevelManager.OnLevelUpdate -= LevelUpdated;
	}

	void OnEnable()
	{
		UpdateState();
	}
}

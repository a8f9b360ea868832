/*
 * Shows the account level-up popup one level at a time, from the first level whose reward the user
 * has not yet received up to the new level. Setup works out the starting level and runs
 * DoLevelUpRewardSequence, which asks the server to craft that level's rewards and plays two
 * animated stages. ButtonOkAnim and ButtonOk advance the popup: the first press skips to the
 * reward stage, and later presses step to the next level or close the menu. During the tutorial
 * every pending level is claimed at once, with no animation.
 */
using System.Collections;
using DB;
using DG.Tweening;
using ServerObjects;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class menu_UserLevelPopup : GameMenu
{
	[SerializeField] private Text m_TxtNewUserLvl;
	[SerializeField] private Text m_TxtAddedStam;
	[SerializeField] private Transform m_RewardList;
	[SerializeField] private SkeletonGraphic m_SequenceSkeleton1;
	[SerializeField] private SkeletonGraphic m_SequenceSkeleton2;
	public RectTransform sequence1Go;
	public RectTransform sequence2Go;
	private int newLvl;
	private int currentLvl;

	private bool m_WasSuccess;
	private bool m_IsAnimating;
	/// <summary>
	/// Skin tier for the sequence animation; Sequence1 clamps it to 1–7.
	/// </summary>
	private int tier = 1;

	private void Start()
	{
		sequence1Go.gameObject.SetActive(false);
		sequence2Go.gameObject.SetActive(false);
		m_TxtNewUserLvl.gameObject.SetActive(false);
	}

	public void Setup (int newLvl, int tier)
	{
		this.newLvl = newLvl;
	    this.tier = tier;

		// Finds the highest level up to newLvl whose key the user already holds; levels with keyID
		// <= 0 cannot mark progress. Example: newLvl 5 with keys for levels 2 and 3 gives 3, which
		// is then raised to 4, so levels 4 and 5 are shown. With no matching key the display
		// starts at level 1.
		currentLvl = 0;
		for (int i = 1; i <= newLvl; i++)
		{
			int keyID = AccountLevelDB.GetAccountLevelData(i).keyID;

			if (keyID <= 0)
			{
				continue;
			}

			if (BlitzHelper.currentUser.keys.ContainsKey(keyID))
			{
				currentLvl = i;
			}
		}

		Debug.LogWarning("currentDisplayLevel: " + currentLvl);
		currentLvl++;

		if (IntroTutorialManager.isTutorial)
		{
			// Claims each level's crafting reward from currentLvl through newLvl without the
			// popup.
			for (int i = currentLvl; i <= newLvl; i++)
			{
				AccountLevelObj accountLevelObj = AccountLevelDB.GetAccountLevelData(i);
				ServerManager.Instance.SendMSG_villageCraft(accountLevelObj.craftingID, "userLevelUp");
			}
			CloseMenu();
		}
		else
		{
			StartCoroutine(DoLevelUpRewardSequence(currentLvl, this.tier));
		}
	}

	/// <summary>
	/// Closes only when currentLvl equals newLvl; otherwise it moves one level forward and replays
	/// the sequence for that level.
	/// </summary>
	public void ButtonOk ()
	{
		if (m_IsAnimating)
		{
			StopAllCoroutines();
		}

		if (newLvl == currentLvl)
		{
			CloseMenu();
			return;
		}

		currentLvl++;
		StartCoroutine(DoLevelUpRewardSequence(currentLvl, tier));
	}

	/// <summary>
	/// While the animation runs, a press stops it and jumps straight to the reward stage. Once it
	/// has finished, a press behaves like ButtonOk.
	/// </summary>
	public void ButtonOkAnim ()
	{
		if (m_IsAnimating)
		{
			StopAllCoroutines();
			m_IsAnimating = false;
			StartCoroutine(Sequence2());
		}
		else
		{
			ButtonOk();
		}
	}

	public override void OnMenuClose()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// The "Level N" tutorial story uses the user's level at close time, and isShowingLevelUp
		// is cleared only in the story callback.
		StoryDB.DoTutorialStoryIfNotDone("Level " + BlitzHelper.currentUser.GetLevel(), (() =>
		{
			IntroTutorialManager.isShowingLevelUp = false;
		}
		));
	}

	private IEnumerator DoLevelUpRewardSequence (int lvl, int tier)
	{
		m_IsAnimating = true;

		AccountLevelObj lvlObj = AccountLevelDB.GetAccountLevelData(lvl);

		m_WasSuccess = false;

		// Clears the rewards of the previously shown level before new ones arrive.
		foreach (Transform child in m_RewardList)
		{
			Destroy(child.gameObject);
		}

		m_TxtNewUserLvl.text = lvl.ToString();
		gameObject.SetActive(true);

		int stamDiff = 0;
		// Level 1 shows "+0". Otherwise it shows the rise in max PVE stamina from the previous
		// level; for example, 60 against 55 shows "+5".
		if (lvl > 1)
		{
			stamDiff = lvlObj.maxStamPVE - AccountLevelDB.GetAccountLevelData(lvl - 1).maxStamPVE;
		}
		m_TxtAddedStam.text = "+" + stamDiff;

		if (lvlObj != null && lvlObj.craftingID != 0)
		{
			Vector2 elementSize = m_RewardList.GetComponent<RectTransform>().sizeDelta;

			// The response callback fills the reward list whenever the server answers, and the
			// animation below does not wait for it.
			ServerManager.Instance.SendMSG_villageCraft(lvlObj.craftingID, "userLevelUp", -10,
				(respObj =>
				{
					if (respObj != null && respObj.success)
					{
						if (respObj.itemsAdded != null)
						{
							foreach (itemsAddedObj itm in respObj.itemsAdded)
							{
								RectTransform element = listItem_GenericItem.InstantiateAsItem(itm.itemID, itm.quantity).GetComponent<RectTransform>();
								element.SetParent(m_RewardList, false);
							}
						}
						if (respObj.curAdded != null)
						{
							foreach (currAddedObj cur in respObj.curAdded)
							{
								RectTransform element = listItem_GenericItem.InstantiateAsCurrency(cur.currencyType, cur.amount).GetComponent<RectTransform>();
								element.SetParent(m_RewardList, false);
							}
						}
						m_WasSuccess = true;
					}
				}));
		}

		// Hides both stages so Sequence1 always starts from a hidden state, including on replays
		// for later levels.
		sequence1Go.gameObject.SetActive(false);
		sequence2Go.gameObject.SetActive(false);
		m_TxtNewUserLvl.gameObject.SetActive(false);

		yield return StartSequences(lvl, tier);

		m_IsAnimating = false;

		yield return null;
	}

	private IEnumerator StartSequences (int level, int tier)
	{
		yield return StartCoroutine(Sequence1(level, tier));
		yield return StartCoroutine(Sequence2());

		yield return null;
	}

	private IEnumerator Sequence1 (int level, int tier)
	{
		yield return new WaitForSeconds(0.1f);
		sequence1Go.gameObject.SetActive(true);
		m_TxtNewUserLvl.gameObject.SetActive(true);
		m_TxtNewUserLvl.transform.localScale = new Vector3(5f, 5f, 1f);
		m_TxtNewUserLvl.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f);
		// Example: tier 9 gives skin "7", and tier 0 gives "1".
		string skinToUse = Mathf.Clamp(tier, 1, 7).ToString();
		sequence1Go.localScale = new Vector3(1f, 1f, 1f);
		m_SequenceSkeleton1.initialSkinName = skinToUse;
		// Re-initializes the skeleton so the new initial skin takes effect.
		m_SequenceSkeleton1.Initialize(true);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_levelup_popup");
		// Holds the first stage for 2.3 s before StartSequences runs Sequence2.
		yield return new WaitForSeconds(2.3f);
		yield return null;
	}

	private IEnumerator Sequence2 ()
	{
		sequence2Go.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
		sequence2Go.gameObject.SetActive(true);
		// Shrinks the first stage to 0.2 while the reward stage grows from 0.3 to full size, then
		// gives a short punch once it reaches full size.
		sequence1Go.DOScale(new Vector3(0.2f, 0.2f, 1f), 0.3f);
		sequence2Go.DOScale(new Vector3(1f, 1f, 1f), 0.3f).OnComplete(delegate
		{
			sequence2Go.DOPunchScale(new Vector3(0.17f, 0.17f, 0f), 0.2f, 0, 0.1f);
		});
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_levelup_popup_rewards");
		yield return null;
	}
}

/*
 * Builds and runs the post-battle PvP result screen. Setup fills in names, the trophy change
 * against the count saved in PlayerPrefs, the brawl rank change and the list of rewards, then
 * starts the DoSequence coroutine. On a win that coroutine drops a box at the current enemy's
 * position and polls until Button_OpenBox sets its clicked flag. It then opens the box, dims the
 * background and runs the token fill menu. In a reward battle it repeats the drop-and-wait with a
 * chest. Wins and losses both end with the winner text and trumpets.
 */
using UnityEngine;
using System.Collections;
using GooglePlayGames.OurUtils;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 0414

public class RewardSequencePVP : MonoBehaviour
{
	[SerializeField] private Text txtUsername = null;
	[SerializeField] private Text txtEnemyName = null;
	[SerializeField] private Text txtRankTotal = null;
	[SerializeField] private Text txtRankChange = null;
	[SerializeField] private Text txtTrophyTotal = null;
	[SerializeField] private Text txtEnemyTrophyTotal = null;
	[SerializeField] private Text txtTrophyChange = null;
	[SerializeField] private Text txtLevel = null;
	[SerializeField] private Text txtEnemyLevel = null;
	[SerializeField] private Text txtEnemyRank = null;
	[SerializeField] private Text txtEnemyRankChange = null;
	/// <summary>
	/// Scroll container that Setup fills with one row per item and one per currency gained.
	/// </summary>
	[SerializeField] private ScrollBox m_ScrollboxRewards;
	[SerializeField] private GameObject m_RewardMenu = null;
	[SerializeField] private GameObject m_BoxPrefab = null;
	[SerializeField] private GameObject m_ChestPrefab = null;
	[SerializeField] private GameObject m_ButtonChestOpen = null;
	[SerializeField] private GameObject m_ButtonBoxOpen = null;
	[SerializeField] private GameObject m_RankUp = null;
	[SerializeField] private GameObject m_RankDown = null;
	[SerializeField] private GameObject m_RankChangeBox = null;
	[SerializeField] private GameObject m_OppRankUp = null;
	[SerializeField] private GameObject m_OppRankDown = null;
	[SerializeField] private GameObject m_OppRankBox = null;
	[SerializeField] private Image m_ImgWinnerBannerUser = null;
	[SerializeField] private Image m_ImgWinnerBannerOpp = null;
	[SerializeField] private Image m_ImgBlackBG = null;
	[SerializeField] private PvpTokenFillMenu m_TokenFillMenu = null;

	[SerializeField] private GameObject m_BannerPlayer = null;
	[SerializeField] private GameObject m_BannerOpp = null;

	[SerializeField] private RectTransform m_RewardMenuBG = null;
	[SerializeField] private GameObject rewardsBox = null;
	[SerializeField] private GameObject youWinGradient = null;
	[SerializeField] private GameObject enemyWinGradient = null;
	[SerializeField] private GameObject youWinNameGradient = null;
	[SerializeField] private HorizontalLayoutGroup rewardsLayout = null;

	/// <summary>
	/// Holds the spawned box and is then overwritten by the spawned chest; SequenceOpenBox and
	/// SequenceOpenChest animate whichever object is stored here.
	/// </summary>
	private GameObject m_RewardChestInstance = null;
	/// <summary>
	/// Collects the rows created for hero pieces; cleared at the start of each Setup so a repeated
	/// call starts from an empty list.
	/// </summary>
	private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
	/// <summary>
	/// Set only after SequenceDropChest's two-second wait, so Button_OpenChest ignores taps while
	/// the chest is still landing.
	/// </summary>
	private bool m_ChestReadyToClick = false;
	/// <summary>
	/// True when the server response lists any items, keys or currency. DoSequence uses it to
	/// decide whether the chest phase runs, and it is also passed to the token fill.
	/// </summary>
	private bool m_IsRewardBattle = false;
	private BattleManager mManager = null;

	/// <summary>
	/// Ready flags open the click window; clicked flags are what DoSequence polls every frame to
	/// leave its wait loops.
	/// </summary>
	private bool m_BoxReadyToClick = false;
	private bool m_BoxClicked = false;
	private bool m_ChestClicked = false;

	[SerializeField] private GameObject m_PlayerWinnerText = null;
	[SerializeField] private GameObject m_OpponentWinnerText = null;
	[SerializeField] private GameObject m_PlayerTrumpets = null;
	[SerializeField] private GameObject m_OpponentTrumpets = null;

	public menu_BattleOptions m_BattleUI;

	/// <summary>
	/// Resets every banner, text and trumpet to hidden, fills the texts, builds the reward list and
	/// finally starts DoSequence, so all UI state is in place before the first animation frame.
	/// </summary>
	public void Setup(ServerObjects.ServerObj_Response respObj, Brawl brawl, bool playerWin)
	{
		m_TokenFillMenu.gameObject.SetActive(false);

		if (respObj != null)
		{
			// A list that is present but empty still counts, because only null is tested here.
			if (respObj.itemsAdded != null || respObj.keysAdded != null || respObj.curAdded != null)
			{
				m_IsRewardBattle = true;
			}
		}
		m_HeroPieceRewardsItems.Clear();
		m_BannerPlayer.SetActive(false);
		m_BannerOpp.SetActive(false);

		m_PlayerWinnerText.SetActive(false);
		m_OpponentWinnerText.SetActive(false);

		m_PlayerTrumpets.SetActive(false);
		m_OpponentTrumpets.SetActive(false);

		// Setup the UI
		gameObject.SetActive(true);
		m_RewardMenu.SetActive(false);
		// The dimming overlay starts fully transparent; SequenceBGFade later tweens it to half
		// alpha and back.
		m_ImgBlackBG.color = new Color(0f, 0f, 0f, 0f);
		rewardsBox.SetActive(false);
		mManager = FindObjectOfType<BattleManager>();
		m_ImgWinnerBannerUser.color = new Color(1f, 1f, 1f, 1f);
		// The user banner is drawn at full brightness and the opponent banner at half brightness.
		m_ImgWinnerBannerOpp.color = new Color(0.5f, 0.5f, 0.5f, 1f);

		txtUsername.text = BlitzHelper.currentUser.GetUsername();
		// An empty opponent name falls back to a placeholder label.
		if (BattleInitData.pvpOpponentData.username == string.Empty)
		{
			txtEnemyName.text = "UnknownUser";
		}
		else
		{
			txtEnemyName.text = BattleInitData.pvpOpponentData.username.ToString();
		}
		txtEnemyTrophyTotal.text = BattleInitData.pvpOpponentData.numTrophies.ToString();

		// Trophy RSS
		int oldTrophyTotal = PlayerPrefs.GetInt("lastTrophyCount", 0);
		int trophyDifference = BlitzHelper.currentUser.pvpTrophies - oldTrophyTotal;

		txtTrophyTotal.text = oldTrophyTotal.ToString();
		txtTrophyChange.text = (trophyDifference >= 0 ? "+" : "")+trophyDifference;
		txtTrophyChange.color = trophyDifference >= 0 ? ColorConstants.pvpTextGreen : ColorConstants.pvpTextRed;

		if (BattleUIManager.Instance().tapoutsideDetector != null)
		{
			BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
		}

		// Rank texts are filled only when the brawl exists and contains the current user;
		// otherwise the rank box is hidden.
		if (brawl != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
		{
			int oldRank = PlayerPrefs.GetInt("lastTournyRank", 0);
			int newRank = brawl.UserByID(BlitzHelper.currentUser.ID).rank;

			BrawlUser oppUser = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
			int oldOppRank = 0;
			if (oppUser != null)
			{
				txtEnemyRank.transform.parent.gameObject.SetActive(true);
				oldOppRank = oppUser.rank;
				txtEnemyRank.text = oldOppRank.ToString();
			}
			else
			{
				txtEnemyRank.transform.parent.gameObject.SetActive(false);
			}

			// A lower rank number is better. An old rank of 12 and a new rank of 9 give -3, which
			// shows the up arrow and the text "3". A difference of zero shows neither arrow.
			int rankDifference = newRank - oldRank;

			m_RankUp.SetActive(rankDifference < 0);
			m_RankDown.SetActive(rankDifference > 0);
			txtRankTotal.text = newRank.ToString();
			txtRankChange.text = Mathf.Abs(rankDifference).ToString();
		}
		else
		{ // we're not in a brawl

			m_RankChangeBox.SetActive(false);
			txtRankChange.text = "no brawl!";
		}

		youWinGradient.SetActive( playerWin );
		enemyWinGradient.SetActive(!playerWin);

		// The rewards box appears only when at least one item or currency entry exists.
		if ((BattleOverData.itemsGained != null && BattleOverData.itemsGained.Count > 0) || (BattleOverData.currencyGained != null && BattleOverData.currencyGained.Length > 0))
		{
			rewardsBox.SetActive(true);

			if (BattleOverData.itemsGained != null)
			{
				foreach (int itemId in BattleOverData.itemsGained.Keys)
				{
					var item = DB.ItemDB.GetItem(itemId);
					// Hero pieces get a hero-piece row and are also kept in the hero piece list;
					// every other category gets a generic item row.
					if (item.category == (int)ItemCategory.HeroPiece)
					{
						var heroPieceItem = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(item.ID), BattleOverData.itemsGained[itemId], true, false);
						var heroPieceRect = heroPieceItem.GetComponent<RectTransform>();
						m_HeroPieceRewardsItems.Add(heroPieceRect);
						m_ScrollboxRewards.AddItem(heroPieceRect);
					}
					else
					{
						var genericItem = listItem_GenericItem.InstantiateAsItem(itemId, BattleOverData.itemsGained[itemId], true, false);
						m_ScrollboxRewards.AddItem(genericItem.GetComponent<RectTransform>());
					}
				}
			}

			if (BattleOverData.currencyGained != null)
			{
				for (int index = 0; index < BattleOverData.currencyGained.Length; index++)
				{
					var genericItem = listItem_GenericItem.InstantiateAsCurrency(BattleOverData.currencyGained[index].currencyType, BattleOverData.currencyGained[index].amount, true, true, false);
					m_ScrollboxRewards.AddItem(genericItem.GetComponent<RectTransform>());
				}
			}

			LayoutElement layoutElement = m_ScrollboxRewards.GetComponent<LayoutElement>();
			RectTransform scrollContentBox = m_ScrollboxRewards.GetContentBox();

			// The layout element takes the content's width. If the content is wider than the
			// rewards container, the row is anchored to the left so its start is visible and the
			// rest can scroll. For example, 900 units of content in a 600-unit container align
			// left, while 400 units are centred.
			if (scrollContentBox != null && layoutElement != null)
			{
				layoutElement.preferredWidth = scrollContentBox.sizeDelta.x;

				Vector2 containerSize = rewardsLayout.GetComponent<RectTransform>().rect.size;
				if (scrollContentBox.sizeDelta.x > containerSize.x)
				{
					rewardsLayout.childAlignment = TextAnchor.MiddleLeft;
				}
				else
				{
					rewardsLayout.childAlignment = TextAnchor.MiddleCenter;
				}
			}

			m_ScrollboxRewards.Sort(false);
		}
		else
		{
			rewardsBox.SetActive(false);
		}

		m_BattleUI.gameObject.SetActive(false);

		var skipFillUp = false;

		// A tier of 1 is passed when there is no brawl.
		StartCoroutine(DoSequence(skipFillUp, playerWin, brawl != null ? brawl.tier : 1));
	}

	/// <summary>
	/// Each step is awaited in turn, so the animations never overlap. On a loss everything but the
	/// result menu is skipped.
	/// </summary>
	private IEnumerator DoSequence(bool skipFillUp, bool playerWin, int tier)
	{
		if (playerWin)
		{
			if (!skipFillUp)
			{
				yield return SequenceDropBox();
				// Polls once per frame until Button_OpenBox sets the flag; there is no timeout.
				while (!m_BoxClicked)
				{
					yield return null;
				}
				yield return SequenceOpenBox();
				yield return SequenceBGFade(new Color(0f, 0f, 0f, 0.5f));
				yield return SequenceOpenTokenFillMenu();
				yield return m_TokenFillMenu.DoFill(m_IsRewardBattle, tier);
			}

			// Hides the box button even when the fill step is skipped.
			m_ButtonBoxOpen.gameObject.SetActive(false);

			if (m_IsRewardBattle)
			{
				yield return SequenceBGFade(new Color(0f, 0f, 0f, 0f));
				yield return SequenceDropChest();
				while (!m_ChestClicked)
				{
					yield return null;
				}
				yield return SequenceOpenChest();
				yield return SequenceBGFade(new Color(0f, 0f, 0f, 0.5f));
			}
		}

		yield return SequenceOpenResultMenu(playerWin);	
		yield return null;	
	}

	/// <summary>
	/// Taps are ignored until the box has finished dropping and its button is active. Hiding the
	/// button afterwards makes any later tap fail the active check.
	/// </summary>
	public void Button_OpenBox()
	{
		if (!m_BoxReadyToClick)
		{
			return;
		}
		if (m_ButtonBoxOpen.activeInHierarchy)
		{
			m_BoxClicked = true;
			m_ButtonBoxOpen.gameObject.SetActive(false);
		}
	}

	public void Button_OpenChest()
	{
		if (!m_ChestReadyToClick)
		{
			return;
		}
		if (m_ButtonChestOpen.activeInHierarchy)
		{
			m_ChestClicked = true;
			m_ButtonChestOpen.gameObject.SetActive(false);
		}
	}	

	public void Button_BackToMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Leaves the battle by loading the scene by name, which also discards this screen.
		SceneManager.LoadScene("PostBattleClear");
	}

	/// <summary>
	/// Waits exactly as long as the 0.4 s tween, so the next step starts when the fade has
	/// finished.
	/// </summary>
	private IEnumerator SequenceBGFade(Color toColor)
	{
		m_ImgBlackBG.DOColor(toColor, 0.4f);
		yield return new WaitForSeconds(0.4f);
		yield return null;
	}

	private IEnumerator SequenceDropBox()
	{
		m_RewardChestInstance = Instantiate(m_BoxPrefab);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");

		// Spawns at the current enemy controller's position. LookRotation on the reversed camera
		// forward turns the object's front toward the camera.
		m_RewardChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
		m_RewardChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);

		// Gives the drop animation two seconds before clicks are accepted.
		yield return new WaitForSeconds(2f);

		m_BoxReadyToClick = true;
		yield return null;
	}

	private IEnumerator SequenceDropChest()
	{
		m_RewardChestInstance = Instantiate(m_ChestPrefab);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");

		m_RewardChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
		m_RewardChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);

		yield return new WaitForSeconds(2f);

		m_ChestReadyToClick = true;
		yield return null;
	}

	private IEnumerator SequenceOpenBox()
	{
		Animator[] animators = m_RewardChestInstance.GetComponentsInChildren<Animator>();
		foreach (Animator animator in animators)
		{
			if (animator != null)
			{
				// Sets the "death" flag on every animator in the spawned object, which drives its
				// open animation.
				animator.SetBool("death", true);
			}
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_rewardbox_open");

		yield return new WaitForSeconds(1f);
		yield return null;
	}

	private IEnumerator SequenceOpenChest()
	{
		Animator[] animators = m_RewardChestInstance.GetComponentsInChildren<Animator>();
		foreach (Animator animator in animators)
		{
			if (animator != null)
			{
				animator.SetBool("death", true);
			}
		}

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");
		// The chest prefab must carry PVPChestAnimController on its root, because GetComponent
		// returns null otherwise and this call would throw.
		m_RewardChestInstance.GetComponent<PVPChestAnimController>().PlayChestOpenEffect();

		yield return new WaitForSeconds(1.4f);
		yield return null;
	}

	private IEnumerator SequenceOpenTokenFillMenu()
	{
		m_TokenFillMenu.gameObject.SetActive(true);
		// Starts the menu 1010 units to the left and slides it to the centre over 0.4 s. The
		// coroutine returns after one frame without waiting for the tween, so DoFill starts while
		// the menu is still moving.
		m_TokenFillMenu.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1010f, 0f);
		m_TokenFillMenu.GetComponent<RectTransform>().DOAnchorPos(
			Vector2.zero, 0.4f
		);
		yield return null;
	}

	private IEnumerator SequenceOpenResultMenu(bool playerWin)
	{
		if (playerWin)
		{
			m_PlayerWinnerText.SetActive(true);
			m_OpponentWinnerText.SetActive(false);

			// The trumpets object is active for a single frame and then switched off again.
			m_PlayerTrumpets.SetActive(true);
			yield return null;
			m_PlayerTrumpets.SetActive(false);
		}
		else
		{
			m_PlayerWinnerText.SetActive(false);
			m_OpponentWinnerText.SetActive(true);

			m_OpponentTrumpets.SetActive(true);
			yield return null;
			m_OpponentTrumpets.SetActive(false);
		}

		yield return null;
	}
}

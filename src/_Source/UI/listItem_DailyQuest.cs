/*
 * Shows one active daily quest: its title, progress, reward icons, a countdown to expiry, and
 * either a Go or a Collect button. The menu creates the cell with Instantiate and then calls
 * Setup. Update counts the time down every frame and hides buttons once the quest expires. Go and
 * Collect hand control back to the owning menu; Collect first plays a short button animation in a
 * coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Spine.Unity;
using DB;
using DG.Tweening;

public class listItem_DailyQuest : MonoBehaviour {
    [SerializeField]
    private Text titleText = null;
    [SerializeField]
	private Text descriptionText = null;
    [SerializeField]
    private Text timeRemainingText = null;
    [SerializeField]
    private Text progressBarText = null;

    [SerializeField]
	private GameObject collectButtonContainer = null;
    [SerializeField]
    private Image collectButtonGlow = null;
    [SerializeField]
    private Button collectButton = null;
    [SerializeField]
	private Button goButton = null;
    [SerializeField]
	private GameObject buttonsContainer = null;

    [SerializeField]
    private Image progressBar = null;
    [SerializeField]
    private SpriteSwapper icon = null;
    [SerializeField]
    private SkeletonGraphic newQuestAnim = null;
    [SerializeField]
    private SkeletonGraphic collectAnim = null;
	[SerializeField]
	private listItem_DailyQuestReward[] rewards = null;
	[SerializeField]
	private GameObject newNotifyBanner = null;

	private bool isCollecting = false;
	private menu_DailyQuests dailyQuestMenu = null;
	private float secondsRemaining;
	public DB.QuestDB.QuestDaily quest { get; private set; }
	public ActiveQuest activeQuest { get; private set; }

	int myIndex = 0;

	/// <summary>
	/// The new-quest animation starts off; Update switches it on once the notify banner is visible
	/// in the hierarchy.
	/// </summary>
	public static listItem_DailyQuest Instantiate(menu_DailyQuests dailyQuestMenu, int index = 0) {
		listItem_DailyQuest listItem = Instantiate(Resources.Load<listItem_DailyQuest>(ResourcePaths.LISTITEM_DAILYQUEST_RESOURCES_PATH)) as listItem_DailyQuest;
		listItem.dailyQuestMenu = dailyQuestMenu;
        listItem.newQuestAnim.gameObject.SetActive(false);
		listItem.myIndex = index;
		return listItem;
	}

    void Update() {
        UpdateTimeRemaining(Time.deltaTime);
        if (newNotifyBanner.activeInHierarchy && !newQuestAnim.gameObject.activeInHierarchy) {
            newQuestAnim.gameObject.SetActive(true);
        }
    }

	public void Setup(ActiveQuest activeQuest) {
        NotificationHandler.SetAssociatedID(gameObject, activeQuest.ID);
        collectAnim.gameObject.SetActive(false);
		this.activeQuest = activeQuest;
        quest = QuestDB.GetQuestById(activeQuest.questID);
		if (quest != null) {
			titleText.text = quest.name.ToUpper();
			descriptionText.text = quest.description;
            if (!string.IsNullOrEmpty (quest.icon)) {
                icon.SetSprite(ResourcePaths.PATH_SKILL_ICONS + quest.icon);
			}
            // progress is a 0..1 fraction. For example, progress 0.5 on a quest needing 10 shows
            // "5/10" and a half-filled bar.
            int currNum = Mathf.RoundToInt(activeQuest.progress * quest.num);
            progressBarText.text = string.Format("{0}/{1}", currNum, quest.num);
            progressBar.fillAmount = activeQuest.progress;

			// A complete quest shows Collect with an endless glow fade between full and 0.25
			// alpha. An incomplete quest shows Go.
			bool questComplete = activeQuest.IsComplete();
			goButton.gameObject.SetActive(!questComplete);
			collectButtonContainer.gameObject.SetActive(questComplete);

            if (questComplete) {
                collectButtonGlow.DOFade(0.25f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
            }

			goButton.onClick.AddListener(GoButtonTapped);
			collectButton.onClick.AddListener(CollectButtonTapped);

            // Seconds left until expiry, taken once at setup. From then on, Update subtracts frame
            // time instead of reading the clock again.
            secondsRemaining = activeQuest.expireTs - DBTimeHelper.GetCurrentDBTimestamp();

			//get quest rewards
			var itemsToFlatten = new List<Item>();
            List<Item> itemsForQuest = quest.rewardItemIDs.Select(itemId => ItemDB.GetItem(itemId)).ToList();
			foreach(Item item in itemsForQuest)
			{
				if(item == null)
					continue;
                List<Item> flattenedItem = CraftingDB.FlattenItem(item.ID);
				if(flattenedItem != null)
					itemsToFlatten.AddRange(flattenedItem);
			}

            Dictionary<int, int> itemCountsByItemId = ItemDB.ItemCounts(itemsToFlatten);
			var itemIds = itemCountsByItemId.Keys.ToList();
			// Reward slots are filled in the order of the count dictionary's keys. With 3 distinct
			// items and 4 slots, the fourth slot is hidden; items beyond the number of slots get
			// no slot.
			for(int i = 0; i < rewards.Length; i++)
			{
				listItem_DailyQuestReward reward = rewards[i];
				if(i < itemIds.Count)
				{
					reward.gameObject.SetActive(true);

					Item rewardItem = ItemDB.GetItem(itemIds[i]);

					reward.rewardIcon.SetSprite(ItemDB.LoadSpriteImageName(rewardItem.ID));
					reward.m_Tooltip.SetCustomTooltip(rewardItem.name,rewardItem.description,rewardItem.img);

					reward.rewardCountText.text = string.Format("x{0}", itemCountsByItemId[rewardItem.ID]);

					// A category 11 item is looked up as a hero by its id. When a hero is found,
					// its icon replaces the item sprite.
					if( rewardItem.category == 11 ) {
						GSCharacter charRef = GSCharacter.ByTokenID(rewardItem.ID);

						if( charRef != null ) {
							string spriteName = ResourcePaths.PATH_HERO_ICONS + charRef.image;
							reward.rewardIcon.SetSprite(spriteName);
						}
					}

					// For a category 18 item, the count shows the sum of its attributes' val1
					// instead of the item count.
					if( rewardItem.category == 18) {
						var attribs = ItemDB.GetItemAttributes(rewardItem.ID);
						var n = 0;
						foreach (var itemAttrib in attribs) {
							n += itemAttrib.val1;
						}
						reward.rewardCountText.text = string.Format("x{0}", n);
					}
				}
				else
				{
					reward.gameObject.SetActive(false);
				}
			}

		} else {
			titleText.text = "Unknown Quest";
			descriptionText.text = "Quest ID was not found in quest data.";
		}
	}

	/// <summary>
	/// The "Ends:" text appears only while fewer than 2592000 seconds (30 days) remain and the
	/// formatted time is not empty. Otherwise the label is blank until expiry.
	/// </summary>
	void UpdateTimeRemaining(float timeElapsed) {
        secondsRemaining -= timeElapsed;
		if (secondsRemaining > 0) {
			string newTime = TimeStringConverter.SecToString((int)secondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			if (! (string.IsNullOrEmpty(newTime)) && secondsRemaining < 2592000f) {
				timeRemainingText.text = string.Format("Ends: {0}",  TimeStringConverter.SecToString((int)secondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			} else {
				timeRemainingText.text = string.Empty;
			}
		}
        else {
			// Once the quest expires, Go is hidden. The whole button area is hidden too unless the
			// quest is complete, so a completed quest can still be collected.
			timeRemainingText.text = "ENDED";

			if (!activeQuest.IsComplete()) {
				buttonsContainer.gameObject.SetActive(false);
			}

			goButton.gameObject.SetActive(false);
		}
	}

	void GoButtonTapped() {
		if (quest != null) {
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			dailyQuestMenu.GoToQuest(quest);
		} else {
			Debug.LogWarning("Attempting to go to a null quest");
		}
	}

	/// <summary>
	/// isCollecting stops repeated taps from starting a second collect coroutine.
	/// </summary>
	void CollectButtonTapped() {
		if (!isCollecting) {
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			StartCoroutine("CollectSequence");
		}
	}

	IEnumerator CollectSequence() {
        Debug.LogWarning("Collect pressed on index: " + myIndex);
		isCollecting = true;
		collectButton.interactable = false;
		collectButtonGlow.gameObject.SetActive(false);
		collectAnim.gameObject.SetActive(true);
		collectAnim.AnimationState.SetAnimation(0, "Button_Frame", false);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_collect");
		// Waits 0.45s so the button animation plays before the menu collects the rewards, and
		// passes this cell's RectTransform to it.
		yield return new WaitForSeconds(0.45f);
		if (quest != null) {
			dailyQuestMenu.CollectRewards(activeQuest, GetComponent<RectTransform>());
		} else {
			Debug.LogWarning("Attempting to collect rewards for a null quest");
		}
	}
}

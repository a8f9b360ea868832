/*
 * Runs quick loot for the battle selected on the map. Setup fills a scrolling preview of possible
 * drops and the two costs, and Update keeps cost colours, hero-piece reset timers and scroll
 * gradients current. ButtonGO checks stamina and the quick-loot resource, then PerformQuickLoot
 * spawns a chest under the fx camera and QuickLootRoutine asks the server for the loot. The
 * server's reply builds reward items into m_ItemRewardArea, and RewardListItemAnimate opens the
 * chest, reveals the rewards, waits for a tap and rebuilds the preview. The input blocker turned
 * on in PerformQuickLoot is only turned off at the end of that animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	public class SubMenu_QuickLoot : MonoBehaviour 
	{
		public GameObject m_QuickLootPopUp;
		public GameObject m_ScrollingPanelParent;
		public Text m_EnergyCost;
		public Text m_TimeScrollCost;
		public GameObject m_GenericItemPanel;
		public GameObject m_HeroPiecePanel;
		public GameObject m_GradientRight;
		public GameObject m_GradientLeft;
		public Button m_ButtonStart;
		public menu_Map m_MenuMap;
		public MapMissionPicker m_MissionPicker;

		GameObject mChestInstance;
		public GameObject m_ChestPrefab;

		private bool m_Opened = false;

		public AnimationCurve m_AnimationCurve;

		public Transform m_ItemRewardArea;

		bool skipRewardSequence = false;

		bool quickLootPressed = false;

		public GameObject m_RewardsBG;

		public GameObject m_TapToClose;

		public GameObject m_OpenedFX;

		public bool m_close;

		/// <summary>
		/// Hero-piece slots in the preview list, kept so Update can refresh their reset timers.
		/// </summary>
		private List<GameObject> m_HeroPieces = new List<GameObject>();
		private List<GameObject> m_RewardObjects = new List<GameObject>();
		/// <summary>
		/// Holds every reward shown after a loot, including currency, pets and items; it is emptied
		/// only at the end of RewardListItemAnimate.
		/// </summary>
		private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();

		private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
		private List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece> ();
		private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem> ();
		private List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem> ();

		private int m_QuickCost = 0;
		private int m_StamCost = 0;

		/// <summary>
		/// Any chest left from an earlier run is destroyed at once, so the new one is the only
		/// chest under the fx camera.
		/// </summary>
		public void PerformQuickLoot()
		{
			quickLootPressed = true;
			LoadingManager.Instance.EnableInputBlocker();
			if(mChestInstance != null){DestroyImmediate(mChestInstance);}
			m_Opened = false;
			m_RewardsBG.SetActive(true);
			mChestInstance = Instantiate(m_ChestPrefab) as GameObject;
			Util.SetLayer(mChestInstance, "fx", include_children: true);
			mChestInstance.transform.SetParent(VillageManager.Instance.fxCamera.transform);
			AudioManager.Instance.PlaySoundAndForget("ui_battlechest_appear");
			m_QuickLootPopUp.SetActive(false);
			mChestInstance.transform.localPosition = new Vector3(0, -6.5f, 55.43f);
			mChestInstance.transform.localRotation = Quaternion.Euler(new Vector3(0, 150f, 0));
			BattleInitData.Reset();
			StartCoroutine(QuickLootRoutine());
		}

		public void ButtonHideItem(GameObject obj)
		{
			ZoopAnimation.StartZoop (obj, false);
		}

		/// <summary>
		/// Moves the reward area and opened-chest FX under the fx camera and into the "fx" layer,
		/// so they render in front of the chest spawned later.
		/// </summary>
		public void Start()
		{
			m_GenericItemPanel.SetActive(false);
			m_HeroPiecePanel.SetActive(false);
			m_RewardsBG.SetActive(false);

			m_ItemRewardArea.SetParent(VillageManager.Instance.fxCamera.transform, true);
			Util.SetLayer(m_ItemRewardArea.gameObject, "fx", include_children:true);
			m_ItemRewardArea.GetComponent<RectTransform>().localPosition = new Vector3(0, 2, 100);
			m_ItemRewardArea.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
			m_ItemRewardArea.GetComponent<RectTransform>().localScale = new Vector3(0.1f, 0.1f, 0.1f);

			m_OpenedFX.transform.SetParent(VillageManager.Instance.fxCamera.transform, false);
			Util.SetLayer(m_OpenedFX.gameObject,layername:"fx", include_children:true);
			m_OpenedFX.transform.localPosition = new Vector3(0, -8, 65);
			m_OpenedFX.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
			m_OpenedFX.transform.localScale = new Vector3(1, 1, 1);
		}

		/// <summary>
		/// Locks the map carousel until OnDisable unlocks it. A hero-piece chance is scaled by the
		/// battle's drop percentage, so a chance of 0.5 with a drop percentage of 0.2 becomes 0.1.
		/// </summary>
		public void Setup()
		{
			m_MenuMap.m_CarouselReady = false;
			m_MenuMap.m_LocationCarousel.Lock();

			BattleDB.BattleRewardObj reward = BattleDB.GetBattleRewards(m_MenuMap.GetBattleID());
			List<CraftingDB.QuantityChanceItem> item_list = CraftingDB.FlattenCraftQC(reward.heroPieceCraftingID);

			foreach(CraftingDB.QuantityChanceItem item in item_list)
			{
				item.chance *= reward.heroPieceDropPct;
			}
			item_list.AddRange(CraftingDB.FlattenCraftQC(reward.craftingID2));
			item_list.AddRange(CraftingDB.FlattenCraftQC(reward.craftingID3));


			// Stand-in for pets, which don't have a table, so we weigh by rarities
			List<string> rarityResult = new List<string>();
			// Takes rarity names at indices 1 to 4, then reverses them so the highest index is
			// handled first.
			for(int i = 1; i < 5; i++) {
				rarityResult.Add(GSCharacter.rarityNames[i]);
			}
			// Integer division groups battles by tens: battle 37 gives area 3.
			int areaNum = (m_MenuMap.GetBattleID() / 10); // Assuming 10 battles per area
			rarityResult.Reverse();
			// Go through each rarity in reverse order and give {AreaName}{RARITY} an item amount
			foreach(string rarity in rarityResult) {
				float num = GSProperties.ByIdAsFloat ("area rewards pets " + areaNum + " " + rarity);
				if(num > 0) {
					// A start id of 50 and a rarity number of 3 give item id 503.
					int countStart = GSProperties.ByIdAsInt ("area rewards pets " + areaNum + " item id start") * 10 + GSCharacter.rarityNumberForName(rarity);
					List<CraftingDB.QuantityChanceItem> list_as_qc = CraftingDB.FlattenItemQC(countStart);
					item_list.AddRange(list_as_qc);
				}
			}

			// Craftable gems
			List<string> gem_names = new List<string>() {"dark", "gaea", "mirror", "elemental", "wyld"};
			foreach(string gem_name in gem_names) {
				float num = GSProperties.ByIdAsFloat ("area rewards gems " + areaNum + " " + gem_name);
				// Each configured value only decides whether the item is listed; its size is not
				// used here.
				if(num > 0) {
					int itemID = GSProperties.ByIdAsInt ("area rewards gems " + areaNum + " " + gem_name + " itemID");
					List<CraftingDB.QuantityChanceItem> list_as_qc = CraftingDB.FlattenItemQC(itemID);
					item_list.AddRange(list_as_qc);
				}
			}

			// Keys
			List<string> key_types = new List<string> () { "golden", "silver", "basic"};
			List<int> key_item_ids = new List<int>(){202, 204, 201};
			for (int i = 0; i < key_types.Count; i++) {
				float num = GSProperties.ByIdAsFloat ("area rewards keys " + areaNum + " " + key_types[i]);
				if(num > 0) {
					List<CraftingDB.QuantityChanceItem> list_as_qc = CraftingDB.FlattenItemQC(key_item_ids[i]);
					item_list.AddRange(list_as_qc);
				}
			}

			// Potions
			float potionValue = GSProperties.ByIdAsFloat("area rewards potions " + areaNum + " all");
			if(potionValue > 0) {
				int potionItemId = GSProperties.ByIdAsInt ("area rewards potions " + areaNum + " all itemID");
				List<CraftingDB.QuantityChanceItem> list_as_qc = CraftingDB.FlattenItemQC(potionItemId);
				item_list.AddRange(list_as_qc);
			}


			int currencyType = reward.currencyType;

			// The currency panel is created before the item loop, so it always shows first in the
			// preview.
			GameObject currency_item = Instantiate(m_GenericItemPanel) as GameObject;
			currency_item.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
			currency_item.gameObject.SetActive(true);
			currency_item.GetComponent<listItem_GenericItem>().SetupCurrency(currencyType,reward.minCurrency,reward.maxCurrency,false,true);

			foreach(CraftingDB.QuantityChanceItem item in item_list)
			{
				// Items with chance 0 are left out. Category 11 gets a hero-piece slot with a
				// reset countdown, and every other category gets a generic panel.
				if (ItemDB.GetItem(item.item.ID).category == 11 && item.chance > 0)
				{
					bool resetting = false;
					int loot_reset_time = BattleDB.GetBattlePieceResetTime(m_MenuMap.GetBattleID());
					float reset_time_remaining = -1;
					if(loot_reset_time > 0) {
						resetting = true;
						reset_time_remaining = DBTimeHelper.SecondsUntilTimestamp(loot_reset_time);
					}
					GameObject hero_piece_slot = Instantiate(m_HeroPiecePanel) as GameObject;	
					hero_piece_slot.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
					hero_piece_slot.gameObject.SetActive(true);
					string text_quantity = string.Empty;
					// Equal bounds show as "x3", and unequal ones as a range such as "2-5".
					if(item.minQuantity == item.maxQuantity){
						text_quantity = "x" + item.minQuantity;
					}else{
						text_quantity = item.minQuantity + "-" + item.maxQuantity;
					}
					hero_piece_slot.GetComponent<listItem_HeroPiece>().Setup(item.item, text_quantity, resetting, reset_time_remaining, true, true);
					m_HeroPieces.Add(hero_piece_slot);
				}
				else if (ItemDB.GetItem(item.item.ID).category == 12 && item.chance > 0)
				{		
					GameObject item_slot = Instantiate(m_GenericItemPanel) as GameObject;	
					item_slot.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
					item_slot.gameObject.SetActive(true);
					item_slot.GetComponent<listItem_GenericItem>().Setup(item.item, item.minQuantity, item.maxQuantity, false, true);
				}
				else if (ItemDB.GetItem(item.item.ID).category == 13 && item.chance > 0)
				{
					GameObject item_slot = Instantiate(m_GenericItemPanel) as GameObject;	
					item_slot.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
					item_slot.gameObject.SetActive(true);
					item_slot.GetComponent<listItem_GenericItem>().Setup(item.item, item.minQuantity, item.maxQuantity, false, true);
				}
				else if (item.chance > 0)
				{
					GameObject item_slot = Instantiate(m_GenericItemPanel) as GameObject;	
					item_slot.gameObject.transform.SetParent(m_ScrollingPanelParent.transform,false);
					item_slot.gameObject.SetActive(true);
					item_slot.GetComponent<listItem_GenericItem>().Setup(item.item,item.minQuantity,item.maxQuantity,false,true);
				}
			}

			m_QuickCost = BattleDB.GetQuickLootCost(m_MenuMap.GetBattleID());
			m_StamCost = BattleDB.GetBattleStaminaCost(m_MenuMap.GetBattleID());
			m_TimeScrollCost.text = m_QuickCost.ToString();
			m_EnergyCost.text = m_StamCost.ToString();

		}

		public void ButtonGO(){
			m_ButtonStart.interactable = false;
			StartCoroutine (WaitForBattleID());
		}

		void OnDisable()
		{
			// Destroy is deferred, so the children are also detached to leave the panel empty
			// straight away; the carousel lock taken in Setup is released here.
			foreach (Transform child in m_ScrollingPanelParent.transform) { Destroy(child.gameObject); }
			m_ScrollingPanelParent.transform.DetachChildren();
			m_HeroPieces.Clear();
			m_MenuMap.m_LocationCarousel.Unlock();
			m_MenuMap.m_CarouselReady = true;
		}

		void Update()
		{
			if(Singleton<StaminaManager>.Instance.GetStamina() >= m_StamCost){
				m_EnergyCost.color = Color.white;
			}else{
				m_EnergyCost.color = ColorConstants.outOfResources;
			}

			if(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() >= m_QuickCost){
				m_TimeScrollCost.color = Color.white;
			}else{
				m_TimeScrollCost.color = ColorConstants.outOfResources;
			}

			int resetTime = BattleDB.GetBattlePieceResetTime(m_MenuMap.GetBattleID());

			if (resetTime > 0)
			{
				foreach(GameObject go in m_HeroPieces)
				{
					listItem_HeroPiece hp = go.GetComponent<listItem_HeroPiece>();
					if (hp.m_ResetTimer == null) 
					{
						continue;
					}

					// A piece whose m_ResetTime is still positive gets a fresh countdown; any
					// other piece has its reset panel hidden and its greyscale removed.
					if(hp.m_ResetTime > 0){
						hp.m_ResetTime = DBTimeHelper.SecondsUntilTimestamp(resetTime);
						hp.m_ResetTimer.text = TimeStringConverter.SecToString((int)hp.m_ResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
					}else{
						hp.m_LootResetPanel.SetActive(false);
						hp.m_Desaturater.SetGreyscaled(false);
					}
				}
			}

			// The ScrollRect sits two levels above the scrolling panel.
			ScrollRect window_scroll = m_ScrollingPanelParent.transform.parent.parent.GetComponent<ScrollRect>();
			if(window_scroll != null) {
				// Content narrower than the viewport hides both gradients. Otherwise the left one
				// shows once scrolled away from the start and the right one until the end is
				// reached.
				if(window_scroll.viewport.rect.width > window_scroll.content.rect.width) {
					m_GradientLeft.SetActive(false);
					m_GradientRight.SetActive(false);
				} else {
					m_GradientLeft.gameObject.SetActive(window_scroll.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
					m_GradientRight.SetActive(window_scroll.normalizedPosition.x < 1-Util.SUPER_LOW_PRECISION_EPSILON);
				}
			}
		}

		private bool OpenChest()
		{
			m_Opened = true;
			AudioManager.Instance.PlaySoundAndForget("ui_battlechest_open");
			m_ItemRewardArea.gameObject.SetActive(true);

			if(mChestInstance != null){
				Animator[] mChestAnimators = mChestInstance.GetComponentsInChildren<Animator>();

				foreach(Animator a in mChestAnimators)
				{
					if(a != null){
						// Sets "death" on every animator in the chest to play its opening.
						a.SetBool("death", true);
					}
				}

			}
			return true;
		}

		public void ButtonTapToClose()
		{
			m_close = true;
		}

		/// <summary>
		/// Waits until the map has a battle selected, then checks stamina and then the quick-loot
		/// resource; either check may open the out-of-resources menu. A failure re-enables the
		/// start button that ButtonGO disabled, and only a pass runs PerformQuickLoot.
		/// </summary>
		IEnumerator WaitForBattleID()
		{
			yield return new WaitUntil(() => m_MenuMap.GetBattleID() > 0);
				int quickCost = BattleDB.GetQuickLootCost(m_MenuMap.GetBattleID());
				int stamCost = BattleDB.GetBattleStaminaCost(m_MenuMap.GetBattleID());

			if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, stamCost, OORMenuOnFalse:true)){
				m_ButtonStart.interactable = true;
				yield break;
			}
				
			if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.kitsune, quickCost, OORMenuOnFalse:true)){
				m_ButtonStart.interactable = true;
				yield break;
			}
			PerformQuickLoot();
			yield return null;
		}

		/// <summary>
		/// The coroutine only sends the request and ends; all reward handling happens in the server
		/// callback, which starts RewardListItemAnimate when done.
		/// </summary>
		private IEnumerator QuickLootRoutine(){

			ServerManager.Instance.SendMSG_quickLoot (m_MenuMap.GetBattleID (), (ServerObjects.ServerObj_Response response) => {
				int numItems = 0;

				m_ItemRewardArea.gameObject.SetActive(true);

				AnalyticsManager.Instance.DoBattle(response, quick_battle: true, method : "quick_loot", battleID : m_MenuMap.GetBattleID());

				if(response.itemsAdded != null)
				{
					// Currency and pets are read only when itemsAdded is present. Zero-amount
					// currency and null pets are skipped, and each shown reward gets a 90 by 110
					// layout size.
					if(response.curAdded != null){
						foreach(ServerObjects.currAddedObj curr in response.curAdded)
						{
							if(curr.amount > 0){
								numItems++;
								listItem_GenericItem li = listItem_GenericItem.InstantiateAsCurrency (curr.currencyType, curr.amount, false, true, true);
								li.transform.SetParent (m_ItemRewardArea, false);
								li.gameObject.AddComponent<LayoutElement> ();
								li.gameObject.GetComponent<LayoutElement> ().preferredWidth = 90;
								li.gameObject.GetComponent<LayoutElement> ().preferredHeight = 110;
								m_HeroPieceRewardsItems.Add (li.GetComponent<RectTransform> ());
							}
						}
					}

					if(response.petAdded != null){
						foreach(Pet p in response.petAdded){
							if(p != null){
								numItems++;
								GSPet pet = GSStaticData<GSPet>.ByID(p.id);
								listItem_GenericItem li = listItem_GenericItem.InstantiateAsGSPet (pet, true);
								li.transform.SetParent(m_ItemRewardArea, false);
								li.gameObject.AddComponent<LayoutElement> ();
								li.gameObject.GetComponent<LayoutElement> ().preferredWidth = 90;
								li.gameObject.GetComponent<LayoutElement> ().preferredHeight = 110;
								m_RewardPets.Add (li);
								m_HeroPieceRewardsItems.Add (li.GetComponent<RectTransform> ());
							}
						}
					}

					foreach (ServerObjects.itemsAddedObj itm in response.itemsAdded)
					{
						Item item = ItemDB.GetItem(itm.itemID);
						if(item.category == 11)
						{
							numItems++;
							GSCharacter token = GSCharacter.ByTokenID(item.ID);
							listItem_HeroPiece li = listItem_HeroPiece.Instantiate(token, itm.quantity, true, true);
							m_RewardHeroPieces.Add(li);
							li.transform.SetParent(m_ItemRewardArea, false);
							li.gameObject.AddComponent<LayoutElement>();
							li.gameObject.GetComponent<LayoutElement>().preferredWidth = 90;
							li.gameObject.GetComponent<LayoutElement>().preferredHeight = 110;
							m_HeroPieceRewardsItems.Add(li.GetComponent<RectTransform>());
						}else if(item.category != 11){
							numItems++;
							listItem_GenericItem li = listItem_GenericItem.InstantiateAsItem(itm.itemID, itm.quantity, true, true);
							m_RewardItems.Add(li);
							li.transform.SetParent(m_ItemRewardArea, false);
							li.gameObject.AddComponent<LayoutElement>();
							li.gameObject.GetComponent<LayoutElement>().preferredWidth = 90;
							li.gameObject.GetComponent<LayoutElement>().preferredHeight = 110;
							m_HeroPieceRewardsItems.Add(li.GetComponent<RectTransform>());
						}
					}

					// Rewards start fully transparent so the animations can reveal them.
					foreach(Transform t in m_ItemRewardArea){
						UITintable uiTint = t.GetComponent<UITintable>();
						if(uiTint == null) continue;
						uiTint.SetAlpha(0);
					}
				}
				Dictionary<int,List<Character>> characters = BattleDB.GetBattleEnemies(m_MenuMap.GetBattleID());
				List<Character> listCharacter = new List<Character>();
				// Enemy waves are read by keys 1 through Count, so a gap in the keys throws
				// KeyNotFoundException.
				for(int i = 1; i <=characters.Count;i++)
				{
					foreach(Character c in characters[i])
					{
						listCharacter.Add(c);
					}
				}
				QuestManager.Instance.BattleComplete(true,false,listCharacter);

				// The area is hidden again until OpenChest shows it during the animation.
				m_ItemRewardArea.gameObject.SetActive(false);

				StartCoroutine(RewardListItemAnimate());
				return;
			});
			yield return null;
		}

		private IEnumerator RewardListItemAnimate()
		{
			if (m_OpenedFX != null) 
			{	
				m_OpenedFX.SetActive (true);
			}
			// Each pause is ten times the generic item wait: FX first, then the chest opening,
			// then the rewards.
			yield return new WaitForSeconds (listItem_GenericItem.ANIMATION_WAIT_TIME*10);
			OpenChest ();
			yield return new WaitForSeconds (listItem_GenericItem.ANIMATION_WAIT_TIME * 10);

			// Character items animate first so they are on bottom
			if (m_HeroPieceRewardsItems != null && m_HeroPieceRewardsItems.Count > 0) {
				AudioManager.Instance.PlaySoundAndForget ("ui_reward_zoomin");
				// Every reward zooms in together using the hero-piece animation, before the
				// one-by-one generic pass below.
				for (int i = 0; i < m_HeroPieceRewardsItems.Count; i++) {
					listItem_HeroPiece.Animate (m_HeroPieceRewardsItems [i], m_AnimationCurve);
				}
			}
			// When skipRewardSequence is set, each pause shrinks to 0.01 seconds.
			if(!skipRewardSequence) {
				yield return new WaitForSeconds (listItem_HeroPiece.ANIMATION_WAIT_TIME);
			} else {
				yield return new WaitForSeconds (.01f);
			}

			foreach (Transform childTransform in m_HeroPieceRewardsItems)
			{
				AudioManager.Instance.PlaySoundAndForget("ui_reward_zoomin");

				listItem_GenericItem.Animate (childTransform, m_AnimationCurve);
				if(!skipRewardSequence) {
					yield return new WaitForSeconds (listItem_GenericItem.ANIMATION_WAIT_TIME);
				} else {
					yield return new WaitForSeconds (.01f);
				}
			}

			m_TapToClose.SetActive(true);

			// Waits for either the tap-to-close button or any left click, then clears m_close so
			// the next run waits again.
			yield return new WaitUntil(() => m_close || Input.GetMouseButtonDown(0));

			m_close = false;
			m_TapToClose.SetActive(false);

			if (m_OpenedFX != null) 
			{
				m_OpenedFX.SetActive(false);
			}

			m_QuickLootPopUp.SetActive(true);

			// The preview is emptied and rebuilt by Setup, which takes the carousel lock again
			// while this panel stays open.
			foreach (Transform child in m_ScrollingPanelParent.transform) { Destroy(child.gameObject); }
			m_ScrollingPanelParent.transform.DetachChildren();
			m_HeroPieces.Clear();
			Setup();

			m_ButtonStart.interactable = true;

			// Battle performed, remove ticket requirement
			PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, BattleDB.s_Battles[m_MenuMap.GetBattleID()].needKey);

			m_MenuMap.ResetMissionPicker ();
			m_MenuMap.ScrollToLastSelectedBattle();

			Destroy(mChestInstance);

			// Reward items are destroyed and detached, and the list is cleared so the next loot
			// starts empty before input is released.
			foreach (Transform child in m_ItemRewardArea) { Destroy(child.gameObject); }
			m_ItemRewardArea.DetachChildren();

			m_ItemRewardArea.gameObject.SetActive(false);

			m_HeroPieceRewardsItems.Clear();
			m_RewardsBG.SetActive(false);
			LoadingManager.Instance.DisableInputBlocker();
		}
	}
}

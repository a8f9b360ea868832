/*
 * Runs the summoning screen: it lists summon keys, lets the user drag a key onto a target, sends
 * the summon request, plays the portal sequence and shows the summoned hero or hero pieces.
 * KeyItemSelected starts a drag, and Update follows the pointer and decides when to call UseKey.
 * UseKey sends the request and starts the portal animation. The server callback rebuilds the key
 * list, logs analytics, raises onHeroesSummoned and calls SummonHero. mServerResponseTimer marks a
 * request in flight, SetMenuState switches the visible sections, and tutorial flags let the intro
 * tutorial drive a scripted or real summon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DB;

public class menu_HeroSummoner : GameMenu
{
	/// <summary>
	/// summon_ResultsOpen and potentialSummons reach the default case of SetMenuState, which only
	/// hides the shared sections.
	/// </summary>
	private enum MenuState
	{
		default_NoKeySelected,
		default_KeySelected,
		summon_Waiting,
		summon_ResultsOpen,
		outOfKeysOpen,
		potentialSummons
	}

	#region Events
	public delegate void heroesSummoned(int count);
	/// <summary>
	/// Raised with a count of 1 once per successful summon response.
	/// </summary>
	public static event heroesSummoned onHeroesSummoned;
	#endregion

	public SpriteSwapper m_FloatingKeyImage; //so this is the dragged key
	public ZoopAnimation m_LoadingSpinner;
	public SummonPortalBehaviour m_Prefab;
	/// <summary>
	/// Created once by Initialize and shared with the result menu. Initialize must run before
	/// anything that uses mInstance without a null check.
	/// </summary>
	private SummonPortalBehaviour mInstance;
	public Text m_DuplicateText;
	public Text m_CollectedText;
	public GameObject m_FloatKeySection;
	public GameObject m_SummonSection;
	public GameObject m_ButtonClose;
	public GameObject m_FullscreenButtonClose;
	public subMenu_SummonResult m_SummonResultMenu;
	public submenu_SummonOutOfKeys m_OutOfKeysMenu;
	public submenu_ShopPotentialSummons m_PotentialSummonsMenu;
	public RectTransform noSummonSection;
	public ScrollBox m_KeyList;
	private MasterAudio.PlaySoundResult mMagicSound = null;
	private float keyAnimationTimer;
	public RectTransform m_KeyTarget;
	private expandListItem_SummonKey m_CurrentKeyItem;
	public bool isDoingTutorialKey = false;
	public bool isDoingTutorialDrag = false;
	public bool isTutorialSummonFaked = false;
	public bool isTutorialCentuar = false;
	private int m_ItemQ = 0;
	private bool m_wasDraggingKey = false;
	/// <summary>
	/// A positive value means a summon request is pending. It is set to 1000 on send and to -1 on
	/// response or in OnEnable, and Update counts it down. After about 1000 seconds with no
	/// response, the menu stops treating the request as pending.
	/// </summary>
	private float mServerResponseTimer = -1f;
	private Vector3 droppedKeyPosition = Vector3.zero;
	private bool m_isDragging;

	public void Initialize()
	{
		if (mInstance == null)
		{
			mInstance = Instantiate(m_Prefab);
			m_SummonResultMenu.m_SummonPortal = mInstance;
		}
		m_wasDraggingKey = false;
	}

	public void ResultMenuClosed()
	{
		mInstance.HideModels();
		m_SummonSection.SetActive(true);
		m_ButtonClose.SetActive(true);
		m_FullscreenButtonClose.SetActive(true);
		VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, false);
		// Returns to the key-selected state only if the current key still has quantity and its
		// list item is open. Otherwise every key item is collapsed.
		if( m_CurrentKeyItem != null && m_CurrentKeyItem.GetItemQuantity() > 0 && m_CurrentKeyItem.IsOpen() )
		{
			SetMenuState(MenuState.default_KeySelected);
		} else {
			SetMenuState(MenuState.default_NoKeySelected);
		}
	}

	public void KeyItemSelected(expandListItem_SummonKey anItem)
	{
		// While isTutorialCentuar is set, selecting any item other than ID 213 is ignored.
		if (isTutorialCentuar && anItem.GetItemWithQuantity().ID != 213)
			return;
		// A key with no quantity opens the out-of-keys submenu instead of starting a drag. The
		// second argument is true when the key is not a free key.
		if( anItem.GetItemQuantity() <= 0)
		{
			SetMenuState(MenuState.outOfKeysOpen);
			m_OutOfKeysMenu.Setup(anItem.GetFirstItem(), !anItem.IsFreeKey());
			return;
		}
		m_FloatingKeyImage.SetSprite(ResourcePaths.PATH_ITEM_AND_CURRENCY + anItem.GetFirstItem().img, false);
		if (m_CurrentKeyItem != null && m_CurrentKeyItem != anItem)
		{
			m_CurrentKeyItem.SetState(ExpandableListItem.MenuState.closed, true);
		}
		m_CurrentKeyItem = anItem;
		// From here, Update moves the floating key with the pointer each frame.
		m_isDragging = true;
	}

	public void UseKey(Item item)
	{
		// In a faked tutorial drag, no summon request is sent, and DoTutorialSummon runs instead.
		if (isDoingTutorialDrag && isTutorialSummonFaked)
		{
			DoTutorialSummon();
		}
		else{
			// The request goes out before the portal sequence starts, so the animation plays while
			// the response is pending.
			SendMessageToServer(item);
			isTutorialCentuar = false;
			GSSummonKey key = GSSummonKey.ByItemID( item.ID );
			if (key != null)
			{
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_start");
				mInstance.StartSummonSequence(key);
			}
			else
			{
				Debug.LogError("no summon data found for itemID: "+item.ID );
			}
		}
	}
	
	// called by ServerManager after successful response
	public void SummonHero(Character unit, int heroPieceQuantity = 0)
	{
		mServerResponseTimer = -1f;

		m_SummonResultMenu.Setup(unit, heroPieceQuantity > 0, heroPieceQuantity);

		if (heroPieceQuantity > 0)
		{
			// Shows progress toward the rank-up requirement as owned quantity over the required
			// value, counting 0 when the item is not held. For example, 7 of 20 gives "7/20
			// COLLECTED".
			var cQ = DB.ClassDB.GetRankupItem(unit.classID, unit.rank);
			var newQ = BlitzHelper.currentUser.items.ContainsKey(cQ.reqKey) ? BlitzHelper.currentUser.items[cQ.reqKey] : 0;
			m_CollectedText.text = newQ + "/" + cQ.reqVal + " COLLECTED";
			m_SummonResultMenu.Setup(unit, true, heroPieceQuantity);
			// For hero pieces, the duplicate and collected texts are handed to SpawnHero. For a
			// new hero, the result menu object is handed over instead.
			mInstance.SpawnHero(unit, m_DuplicateText.gameObject, m_CollectedText.gameObject, m_SummonResultMenu, heroPieceQuantity, this);
		}
		else
		{
			mInstance.SpawnHero(unit, m_SummonResultMenu.gameObject, null, m_SummonResultMenu, heroPieceQuantity, this);
		}
	}

	public void Button_SkipAnimation()
	{
		if(IntroTutorialManager.isTutorial)
			return;
		Debug.LogWarning("SKIP ANIM PRESSED");
	}

	public void ForceCheckKeys()
	{
		UpdateKeys();	
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_SUMMONER);

		if(mInstance != null)
			mInstance.Activate();

		// A timer that is still positive on reopen means the last request never got a response. It
		// is logged and then reset.
		if (WaitingForServerResponse())
		{
			Debug.LogError("menu_HeroSummoner.OnEnable() Last hero summon failed");
		}
		mServerResponseTimer = -1f;

		//BGM
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_focus");
		// The loop sound is kept so that OnDisable can fade it out.
		mMagicSound = Singleton<AudioManager>.Instance.PlaySound("ui_summoning_shine_loop");

		UpdateKeys();
		m_SummonSection.SetActive(true);
		m_ButtonClose.SetActive(true);
		m_FullscreenButtonClose.SetActive(true);
		SetMenuState(MenuState.default_NoKeySelected);
		ResetTimerManager.DailyKeyTimeCheck();
		if(IntroTutorialManager.Instance != null && !IntroTutorialManager.isTutorial)
		{
			IntroTutorialManager.Instance.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SUMMONER_REVIEW);
		}
	}

	protected override void OnDisable()
	{
		if(mInstance != null)
			mInstance.Deactivate();
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true);
		}
		if (mMagicSound != null)
		{
			mMagicSound.ActingVariation.FadeOutNow();
		}
		if(IntroTutorialManager.Instance != null)
		{
			IntroTutorialManager.Instance.ConditionalTutorialsCheck();
		}
		base.OnDisable();
	}

	void Update()
	{
		if (WaitingForServerResponse())
		{
			mServerResponseTimer -= Time.deltaTime;
		}

		if (m_isDragging)
		{
			// The key is anchored bottom-left and placed at the pointer position divided by the
			// canvas scale, which converts screen pixels to canvas units. For example, a pointer
			// at (800, 600) with scale 2 gives (400, 300).
			var rt = (RectTransform)m_FloatingKeyImage.transform;
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.zero;
			rt.anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(rt);
		}

		if(isDoingTutorialDrag && !m_SummonSection.gameObject.activeInHierarchy)
		{
			isDoingTutorialDrag = false;
		}

		// While the button is held, no release is needed: the summon triggers as soon as the
		// floating key's screen position lies inside m_KeyTarget. This is checked only in the
		// tutorial key step, or when no request is pending and the summon section is visible.
		if (Input.GetMouseButton(0) && (isDoingTutorialKey || (!WaitingForServerResponse() && m_SummonSection.activeInHierarchy)))
		{
			var textRect = Core.Util.ScreenRectForRectTransform(m_KeyTarget);
			if (textRect.Contains(Core.Util.ScreenRectForRectTransform(m_FloatingKeyImage.GetComponent<RectTransform>()).position))
			{
				// UseKey runs only when m_CurrentKeyItem is set, because the tutorial key case
				// returns first. In that case the state switches to waiting, but no key is used
				// here.
				if (m_CurrentKeyItem != null || isDoingTutorialKey)
				{
					SetMenuState(MenuState.summon_Waiting);
					if (isDoingTutorialKey)
					{
						isDoingTutorialKey = false;
						isDoingTutorialDrag = false;
						return;
					}
					UseKey(m_CurrentKeyItem.GetItemWithQuantity());
					m_isDragging = false;
					return;
				}
			}
			// While held outside the target, the timer is reset so the key is not sent off-screen.
			keyAnimationTimer = 0f;
			droppedKeyPosition = m_FloatingKeyImage.GetComponent<RectTransform>().transform.position;
		}
		else if (keyAnimationTimer <= 0f && !m_isDragging)
		{
			// With the button up and no drag, the key image is moved off-screen to (1500, 1500).
			// This repeats each time the 0.2 second timer runs out.
			keyAnimationTimer = 0.2f;
			m_FloatingKeyImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(1500, 1500);
		}
		if (keyAnimationTimer > 0f)
		{
			keyAnimationTimer -= Time.deltaTime;
		}

		// On release after a drag, releasing anywhere outside noSummonSection summons under the
		// same conditions as above. Releasing inside it just ends the drag.
		if (m_isDragging && !Input.GetMouseButton(0 ))
		{
			if (isDoingTutorialKey || (!WaitingForServerResponse() && m_SummonSection.activeInHierarchy))
			{
				var noSummonTargetScreenRect = Core.Util.ScreenRectForRectTransform(noSummonSection);
				if (!noSummonTargetScreenRect.Contains(Core.Util.ScreenRectForRectTransform(m_FloatingKeyImage.GetComponent<RectTransform>()).position))
				{
					SetMenuState(MenuState.summon_Waiting);
					if (isDoingTutorialKey)
					{
						isDoingTutorialKey = false;
						isDoingTutorialDrag = false;
						return;
					}
					UseKey(m_CurrentKeyItem.GetItemWithQuantity());
					m_isDragging = false;
					isDoingTutorialDrag = false;
					return;
				}
			}
			m_wasDraggingKey = false;
			m_isDragging = false;
		}
	}

	void DoTutorialSummon()
	{
		isDoingTutorialKey = true;
		SetMenuState(MenuState.default_KeySelected);
		// No villageSummon request is made here. Only an addItem message for item 201 with
		// quantity -1 is sent.
		ServerManager.Instance.SendMSG_addItem(201, -1);
	}

	public void DoTutorialWaitForDrag(bool fakeSummon)
	{
		isDoingTutorialDrag = true;
		// Decides whether a later UseKey goes through DoTutorialSummon or through a real server
		// summon.
		isTutorialSummonFaked = fakeSummon;
		SetMenuState(MenuState.default_NoKeySelected);
	}

	public void KeyInfoSelected(Item anItem)
	{
		m_PotentialSummonsMenu.Setup(anItem);
	}

	private void SetMenuState(MenuState m)
	{
		// Every state first hides these shared parts, so only what its case turns back on stays
		// visible. summon_Waiting also hides the summon section and close buttons, which
		// ResultMenuClosed and OnEnable show again.
		m_FloatKeySection.SetActive(false);
		m_SummonResultMenu.gameObject.SetActive(false);
		m_CollectedText.gameObject.SetActive(false);
		m_DuplicateText.gameObject.SetActive(false);
		m_OutOfKeysMenu.gameObject.SetActive(false);
		m_PotentialSummonsMenu.gameObject.SetActive(false);
		switch (m)
		{
		case MenuState.default_NoKeySelected:
			{
				m_FloatKeySection.SetActive(true);
				for (int i = 0; i < m_KeyList.GetCount(); i++)
				{
					m_KeyList.GetItem(i).GetComponent<expandListItem_SummonKey>().SetState(ExpandableListItem.MenuState.closed, true);
				}
				return;
			}
		case MenuState.default_KeySelected:
			{
				m_FloatKeySection.SetActive(true);
				return;
			}
		case MenuState.summon_Waiting:
			{
				VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false);
				m_SummonSection.SetActive(false);
				m_ButtonClose.SetActive(false);
				m_FullscreenButtonClose.SetActive(false);
				return;
			}
		case MenuState.outOfKeysOpen:
			{
				// The out-of-keys submenu stays hidden during tutorial key or drag steps.
				if (!isDoingTutorialDrag && !isDoingTutorialKey)
				{
					m_OutOfKeysMenu.gameObject.SetActive(true);
				}
				return;
			}
		default:
			return;
		}
	}

	private void UpdateKeys()
	{
		// Remembers the ID of the selected key's first item, or 0 if there is none. After the list
		// is rebuilt, the new list item whose group contains that ID becomes the current key.
		int currentKey = 0;
		if (m_CurrentKeyItem != null)
		{
			if (m_CurrentKeyItem.GetFirstItem() == null)
				currentKey = 0;
			else
				currentKey = m_CurrentKeyItem.GetFirstItem().ID;
		}
		m_KeyList.Clear();
		if (ItemManager.summonItemCache.GroupedSummonItems != null)
		{
			List<SummonItemsCache.GroupedSummonItem> sortedItems = new List<SummonItemsCache.GroupedSummonItem>();
			foreach (SummonItemsCache.GroupedSummonItem item in ItemManager.summonItemCache.GroupedSummonItems.Values)
			{
				// ignore hidden
				if (item.hidden == 1)
				{
					if(item.items == null)
						continue;
					else if(!item.items.Any(x => x.Value > 0))
						continue;
				}
				sortedItems.Add(item);
			}
			// sort: usable items first, by their order.  Then unusable items last by their order
			sortedItems.Sort((x, y) =>
			{
				// Groups where the user holds an item get a -1000 offset, so they sort ahead while
				// sortOrder values stay within 1000 of each other. For example, held with order 5
				// gives -995, which sorts before not held with order 2.
				var xOrder = x.sortOrder + (x.userHasAnItem() ? -1000 : 0);
				var yOrder = y.sortOrder + (y.userHasAnItem() ? -1000 : 0);
				return xOrder.CompareTo(yOrder);
			});
			for (int i = 0; i < sortedItems.Count; i++)
			{
				var pooled = expandListItem_SummonKey.Instantiate(sortedItems[i].items, 
					(resp) => { KeyItemSelected(resp); });
				m_KeyList.AddItem(pooled.GetComponent<RectTransform>());
				if (sortedItems[i].items.ContainsKey(currentKey))
				{
					m_CurrentKeyItem = pooled;
				}
			}
		}
	}

	public override void CloseMenu()
	{
		// Only deactivates the object. The cleanup happens in OnDisable.
		gameObject.SetActive(false);
	}

	#region Server Functions
	private void SendMessageToServer(Item key)
	{
		if (WaitingForServerResponse())
		{
			Debug.LogError("menu_HeroSummoner.StartSummoning() Last hero summon failed");
		}
		// Marks the request as pending until the callback resets the timer to -1.
		mServerResponseTimer = 1000f;

		ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(key.ID).id, 1, 
			(respObj) =>
		{
			mServerResponseTimer = -1f;
			var e = new TrackingEvent("gacha");
			e.Payload["key_type"] = key.name;
			string itemLooted = string.Empty;
			int lootQuantity = 1;
			// Analytics look only at the first added item or unit. An item of category 11 is
			// recorded as a hero piece, and otherwise an added unit is recorded as a hero unlock.
			if(respObj.itemsAdded != null && respObj.itemsAdded.Length > 0)
			{
				lootQuantity = respObj.itemsAdded[0].quantity;
				var item = DB.ItemDB.GetItem(respObj.itemsAdded[0].itemID);
				if(item.category == 11)
				{
					e.Payload["loot_hero_piece"] = item.name;
					e.Payload["loot_hero_piece_quantity"] = lootQuantity;
					itemLooted = "hero piece";
				}
			}
			else if (respObj.unitsAdded != null && respObj.unitsAdded.Count > 0)
			{
				var c = GSCharacter.ByClassID(respObj.unitsAdded.Values.First().classID);
				e.Payload["loot_hero_unlock"] = c.displayName + " " + c.name;
				itemLooted = "hero";
			}
			if(key.ID == ResetTimerManager.DAILY_SUMMON_KEY_ID)
			{
				ResetTimerManager.DailyKeyTimeCheck();
			}
			e.Payload["loot_item"] = itemLooted;
			Singleton<AnalyticsManager>.Instance.AddEvent(e);
			if (onHeroesSummoned != null)
			{
				onHeroesSummoned(1);
			}
			// For an item result, the key list is rebuilt because quantities changed. If the first
			// item is category 11, the owned unit matching that token's character is shown with
			// the piece quantity. Then every added item with positive quantity is spawned at the
			// portal.
			if (respObj.itemsAdded != null && respObj.itemsAdded.Length > 0)
			{
				UpdateKeys();
				Item item2 = ItemDB.GetItem(respObj.itemsAdded[0].itemID);
				if (item2.category == 11)
				{
					Character matchingChar = BlitzHelper.currentUser.units.Values.FirstOrDefault((Character x) => x.id == GSCharacter.ByTokenID(item2.ID).id);
					if (matchingChar != null)
					{
						SummonHero(matchingChar, respObj.itemsAdded[0].quantity);
					}
				}
				mInstance.SpawnItems(
					(from x in respObj.itemsAdded
						where x.quantity > 0
						select x.itemID
					).ToArray()
				);
			}
			else if (respObj.unitsAdded != null && respObj.unitsAdded.Count > 0)
			{
				var newUnitClassID = respObj.unitsAdded.Values.First().classID;
				// For a new unit, the owned unit is matched by the class ID of the first added
				// unit. A real, non-faked tutorial drag ends here.
				Character matchingChar2 = BlitzHelper.currentUser.units.Values.FirstOrDefault((Character x) => x.classID == newUnitClassID);
				if (matchingChar2 != null)
				{
					if (isDoingTutorialDrag && !isTutorialSummonFaked)
					{
						isDoingTutorialDrag = false;
					}
					SummonHero(matchingChar2, 0);
				}
			}
		});
	}

	private bool WaitingForServerResponse()
	{
		return mServerResponseTimer > 0f;
	}
	#endregion
}

/*
 * Shows one hero as a selectable, draggable panel on the map. AdvancedSetUp fills the portrait,
 * rank stars, power and rarity from a Character and wires the button's click and hold events to
 * caller callbacks that receive this panel's index. Update tracks a touch that begins inside the
 * button and runs the same hold callback when the finger moves upward enough. While an external
 * drag is in progress, set through SetDragging, pointer enter and exit toggle the selection
 * highlight.
 */
using System;
using Core.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapHeroPanel : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public SimpleCharacterPortrait m_CharacterPortrait;

	public ButtonBehaviour m_Button;

	public Text m_HeroPower;

	public Text m_HeroLvl;

	public RankStars m_HeroRank;

	public float mPower;

	public GameObject m_Selected;

	private int m_Index;

	private int m_UnitID;

	private int m_ClassID;

	private bool m_InTouch;

	/// <summary>
	/// Set in AdvancedSetUp only when both m_Button and a select callback exist; Update and the
	/// button's onHold share this one delegate.
	/// </summary>
	private UnityAction m_DragAction;

	private bool m_IsSelected;

	private bool m_Dragging;

	private Vector2 m_InitialTouchPosition = Vector2.zero;

	private Rect m_CurrentRect = default(Rect);

	public MapHeroPanel() : base()
	{
	}

	public int GetUnitID()
	{
		return this.m_UnitID;
	}

	public int GetClassID()
	{
		return this.m_ClassID;
	}

	/// <summary>
	/// After the detailed fields are filled, SimpleSetUp runs again with the class ID, so the
	/// portrait is initialized a second time from the class-level GSCharacter and mPower is
	/// reassigned the same value.
	/// </summary>
	public void AdvancedSetUp(int index, Character c, Action<int> unitSelectedAction, Action<Character, int> unitHoldAction)
	{
		this.m_Index = index;
		this.m_UnitID = c.unitID;
		this.m_ClassID = c.classID;
		this.m_CharacterPortrait.Initialize(c);
		if (this.m_Selected != null)
		{
			this.m_Selected.SetActive(false);
		}
		if (this.m_Button != null && unitSelectedAction != null)
		{
			UnityAction selectAction = delegate
			{
				unitSelectedAction(this.m_Index);
			};
			this.m_DragAction = delegate
			{
				unitHoldAction(c, this.m_Index);
			};
			this.m_Button.onClick.AddListener(selectAction);
			this.m_Button.onHold.AddListener(this.m_DragAction);
		}
		if (this.m_HeroRank != null)
		{
			// -10 and false are passed through to RankStars.SetStars unchanged.
			this.m_HeroRank.SetStars(c.rank, -10, false);
		}
		this.mPower = c.displayPower;
		if (this.m_HeroPower != null)
		{
			// Power is shown rounded to a whole number, for example 1234.6 shows as 1235.
			this.m_HeroPower.text = Mathf.RoundToInt(this.mPower).ToString();
		}
		if (this.m_HeroLvl != null)
		{
			this.m_HeroLvl.text = c.displayRarity.ToUpper();
			this.m_HeroLvl.color = c.rarityColor;
		}
		this.SimpleSetUp(c.classID, c.displayPower);
	}

	public void SimpleSetUp(int classID, float power)
	{
		GSCharacter character = GSCharacter.ByClassID(classID);
		this.m_CharacterPortrait.Initialize(character);
		this.mPower = power;
	}

	public void Unselect()
	{
		if (this.m_Selected != null)
		{
			this.m_Selected.SetActive(false);
		}
	}

	public void Select()
	{
		if (this.m_Selected != null)
		{
			this.m_Selected.SetActive(true);
		}
	}

	/// <summary>
	/// A selected hero's panel is hidden and an unselected one is shown again, so selection removes
	/// the panel from the visible list.
	/// </summary>
	public void SetSelected(bool selected)
	{
		this.m_IsSelected = selected;
		base.gameObject.SetActive(!selected);
	}

	public void SetDisabled(bool disabled)
	{
		if (this.m_IsSelected)
		{
			return;
		}
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// The screen rect is captured only on press, so later movement is measured against
			// where the button was at that moment.
			this.m_CurrentRect = Core.Util.ScreenRectForRectTransform(this.m_Button.GetComponent<RectTransform>());
			if (this.m_CurrentRect.Contains(Input.mousePosition))
			{
				this.m_InTouch = true;
				this.m_InitialTouchPosition = (Vector2)Input.mousePosition;
			}
		}
		if (this.m_InTouch)
		{
			// The touch is dropped on release or when horizontal drift passes a quarter of the
			// button's width; for a 200 px wide button that is more than 50 px.
			if (!Input.GetMouseButton(0) || Mathf.Abs(Input.mousePosition.x - this.m_InitialTouchPosition.x) > this.m_CurrentRect.width * 0.25f)
			{
				this.m_InTouch = false;
			}
			else if (Input.mousePosition.y - this.m_InitialTouchPosition.y > this.m_CurrentRect.height * 0.1f || (Input.mousePosition.y - this.m_InitialTouchPosition.y > this.m_CurrentRect.height * 0.05f && Input.mousePosition.y > this.m_CurrentRect.yMax))
			{
				if (this.m_DragAction != null)
				{
					this.m_DragAction();
				}
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.m_Dragging)
		{
			this.m_Selected.SetActive(true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (this.m_Dragging)
		{
			this.m_Selected.SetActive(false);
		}
	}

	public void SetDragging(bool dragging)
	{
		this.m_Dragging = dragging;
	}
}

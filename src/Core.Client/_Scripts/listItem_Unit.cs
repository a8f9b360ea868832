using System;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Unit : MonoBehaviour
{
	public Text m_UnitInfoText;

	public Image m_UnitIconImage;

	public SpriteSwapper m_icon;

	public Image m_iconFriend;

	public GameObject m_FXborder;

	public Material[] m_GreyscaleMats;

	private Character m_UnitInfo;

	[SerializeField]
	private GameObject m_SelectedImage;

	public int m_Index;

	[SerializeField]
	private ProgressBarBehaviour m_RankProgressBar;

	public Image[] m_RankIconImages = new Image[0];

	public Color m_ActualRankColor = Color.yellow;

	public Color m_MaxRankColor = Color.grey;

	public listItem_Unit() : base()
	{
	}

	public static listItem_Unit Instantiate(GSCharacter unitInfo, bool vaultItem = false, bool hideSubparts = false, int index = 0)
	{
		listItem_Unit item = UnityEngine.Object.Instantiate<listItem_Unit>(Resources.Load<listItem_Unit>(ResourcePaths.LISTITEM_UNIT_RESOURCES_PATH));
		item.m_iconFriend.gameObject.SetActive(false);
		item.m_Index = index;
		item.ShowBorderFX(false);
		item.Setup(unitInfo, vaultItem);
		if ((object)unitInfo is Character)
		{
			Character character = (Character)(object)unitInfo;
			item.Setup(character, vaultItem);
		}
		else
		{
			item.SetUnowned();
		}
		if (hideSubparts)
		{
			item.m_RankProgressBar.gameObject.SetActive(false);
		}
		return item;
	}

	public void Setup(GSCharacter unitInfo, bool vaultUnit)
	{
		this.m_icon.GetComponent<Image>().material = this.m_GreyscaleMats[0];
		GSCharacter character = GSCharacter.ByClassID(unitInfo.classID);
		if (!string.IsNullOrEmpty(character.image))
		{
			this.m_icon.SetSprite(ResourcePaths.PATH_HERO_ICONS + character.image, false);
		}
	}

	public void Setup(Character unitInfo, bool vaultUnit)
	{
		NotificationHandler.SetAssociatedID(base.gameObject, unitInfo.unitID);
		this.m_UnitInfo = unitInfo;
		if (unitInfo.rank > this.m_RankIconImages.Length)
		{
			Debug.LogError(string.Concat(new object[]
			{
				base.GetType().Name,
				".Setup: Rank ",
				unitInfo.rank,
				" is not supported, max rank is ",
				this.m_RankIconImages.Length,
				"."
			}), null);
			return;
		}
		this.m_UnitInfoText.gameObject.SetActive(true);
		if (vaultUnit)
		{
			this.m_UnitInfoText.text = UnityEngine.Random.Range(1, 31) + " / " + (UnityEngine.Random.Range(3, 5) * 10);
		}
		else
		{
			this.m_UnitInfoText.text = "LEVEL " + unitInfo.level.ToString();
		}
		int awakenedLevel = unitInfo.awakenedLevel;
		if (awakenedLevel == 1)
		{
			this.m_ActualRankColor = DB.AwakenDB.s_AwakenColor1;
		}
		if (awakenedLevel == 2)
		{
			this.m_ActualRankColor = DB.AwakenDB.s_AwakenColor2;
		}
		if (awakenedLevel == 3)
		{
			this.m_ActualRankColor = DB.AwakenDB.s_AwakenColor3;
		}
		for (int i = 0; i < this.m_RankIconImages.Length; i++)
		{
			this.m_RankIconImages[i].gameObject.SetActive(i < unitInfo.rank);
			if (i < unitInfo.rank)
			{
				this.m_RankIconImages[i].color = this.m_ActualRankColor;
			}
			else
			{
				this.m_RankIconImages[i].color = this.m_MaxRankColor;
			}
		}
		for (int j = 0; j < this.m_RankIconImages.Length; j++)
		{
			this.m_RankIconImages[j].gameObject.SetActive(true);
		}
		DB.CraftingDB.cRequirement rankupItem = DB.ClassDB.GetRankupItem(unitInfo.classID, unitInfo.rank);
		this.m_RankProgressBar.SetCurrentFill(0f);
		if (rankupItem != null && BlitzHelper.currentUser.items.ContainsKey(rankupItem.reqKey))
		{
			float fill = Mathf.Clamp((float)BlitzHelper.currentUser.items[rankupItem.reqKey] / (float)rankupItem.reqVal, 0f, 1f);
			this.m_RankProgressBar.SetCurrentFill(fill);
		}
		else if (rankupItem == null)
		{
			this.m_RankProgressBar.gameObject.SetActive(false);
		}
		if (rankupItem != null)
		{
			this.m_RankProgressBar.gameObject.SetActive(true);
		}
	}

	public void SetUnowned()
	{
		base.gameObject.GetComponent<ButtonBehaviour>().interactable = false;
		this.m_icon.GetComponent<Image>().material = this.m_GreyscaleMats[1];
	}

	public void ShowFriendIcon(bool b, int friendLvl)
	{
		this.m_iconFriend.gameObject.SetActive(b);
		this.m_UnitInfoText.text = "LVL " + friendLvl;
	}

	public Character GetUnitInfo()
	{
		return this.m_UnitInfo;
	}

	public void SetSelected(bool b)
	{
		this.m_SelectedImage.SetActive(b);
	}

	public bool IsSeleced()
	{
		return this.m_SelectedImage.activeInHierarchy;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public void ShowBorderFX(bool b)
	{
		this.m_FXborder.SetActive(b);
	}

	public override bool Equals(object o)
	{
		listItem_Unit other = (listItem_Unit)o;
		if (other == null || other.m_UnitInfo == null || this.m_UnitInfo == null)
		{
			return false;
		}
		return this.m_UnitInfo.unitID == other.m_UnitInfo.unitID;
	}
}

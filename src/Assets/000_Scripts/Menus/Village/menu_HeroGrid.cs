/*
 * Shows a grid of every hero: owned heroes first, in CompareTo order, then heroes from static data
 * the user does not own. An affinity filter rebuilds the grid, and during the intro tutorial only
 * the tutorial's available classes are listed from the owned set. Selecting an owned hero opens
 * menu_HeroCollections for it and closes this grid, while the Back button closes the grid and
 * restores the village bars. Each time the grid is enabled, it destroys any collections menu still
 * in the scene.
 */
using Core;
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_HeroGrid : GameMenu 
{
	[SerializeField] ScrollBox m_heroScrollBox;
	[SerializeField] Text m_TxtHeroCount;
	[SerializeField] GameObject m_TutorialGlow;
	[SerializeField] GameObject m_ButtBack;

	private bool m_BackToVillage = false;

	/// <summary>
	/// Custom comparison authority for sorting Characters
	/// </summary>
	public static int CompareTo(Character c1, Character c2)
	{
		// Higher rounded display power sorts first. Ties are settled by position in
		// GSCharacter.affinities, lower index first, and then by higher rarity. For example, 120.4
		// and 119.6 both round to 120, so affinity decides. An affinity missing from the list gets
		// index -1 and sorts ahead of all listed ones.
		var p1 = Mathf.RoundToInt(c1.displayPower);
		var p2 = Mathf.RoundToInt(c2.displayPower);
		if ( p1 != p2 )
			return p2.CompareTo(p1);
		var a1 = GSCharacter.affinities.IndexOf( c1.affinity );
		var a2 = GSCharacter.affinities.IndexOf( c2.affinity );
		if ( a1 != a2 )
			return a1.CompareTo(a2);
		if ( c1.rarity != c2.rarity )
			return c2.rarity.CompareTo( c1.rarity );
		return 0;
	}

	public void ButtonBackToVillage()
	{
		// The flag must be set before CloseMenu, because OnMenuClose reads it to decide whether to
		// restore the village UI. UnitSelected clears it, so switching to the collections menu
		// does not unload that menu.
		m_BackToVillage = true;
		CloseMenu();
	}

	public override void OnMenuClose()
	{
		m_heroScrollBox.Clear();

		if(m_BackToVillage)
		{
			VillageManager.Instance.SetBottomVisible(true);
			VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false);
			VillageManager.Instance.UnloadMenu(VillageManager.MenuType.Menu_HeroCollection);
		}
	}

	public void UnitSelected( Character c )
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_HERO);
		m_BackToVillage = false;
		VillageManager.Instance.OpenMenuAsync<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection,
			(menu) => 
		{
			// The grid is closed only inside the callback, after the collections menu has loaded,
			// and that menu is then set up for the chosen unit.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			menu.Setup(true, c.unitID);
		});
	}

	void Awake()
	{
		if (m_TutorialGlow != null)
		{
			m_TutorialGlow.SetActive(IntroTutorialManager.isTutorial);
		}
	}

	void OnEnable()
	{
		if (FindObjectOfType<menu_HeroCollections>() != null)
		{
			Destroy(FindObjectOfType<menu_HeroCollections>().gameObject);
		}

		VillageManager.Instance.SetBottomVisible(false);
		VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false);

		m_ButtBack.SetActive(true);
	}

	#region Menu Functions

	public void Setup()
	{
		m_heroScrollBox.Clear();

		FillHeroBox();

		Singleton<LoadingManager>.Instance.HideSmallLoad();

		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Collection Grid");
	}

	public void SortHeroAffinity(string affinity)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

		m_heroScrollBox.Clear();
		FillHeroBox(affinity);
	}

	// fill scrollview with hero icons
	void FillHeroBox(string affinity=null)
	{
		m_heroScrollBox.Clear();

		// Holds the class IDs of the owned units that pass the filters. It is used both to skip
		// those classes among the missing heroes and as the unlocked count.
		var unitsOwned = new List<int>(BlitzHelper.currentUser.units.Count);
		var sortedUnits = new List<Character>(BlitzHelper.currentUser.units.Values);
		var sortedMissing = new List<GSCharacter>();
		for (int i = 0; i < sortedUnits.Count; ++i)
		{
			// Owned units with an empty affinity stay under any filter. After RemoveAt, i is
			// decremented so the element that shifted into slot i is still checked.
			if ( !string.IsNullOrEmpty(affinity) && !string.IsNullOrEmpty(sortedUnits[i].affinity) && sortedUnits[i].affinity != affinity )
			{
				sortedUnits.RemoveAt(i); --i;
			}
			else if ( IntroTutorialManager.isTutorial && ! IntroTutorialManager.availableClasses.Contains(sortedUnits[i].classID) )
			{
				sortedUnits.RemoveAt(i); --i;
			}
			else
				unitsOwned.Add(sortedUnits[i].classID);
		}
		sortedUnits.Sort( (x,y) => CompareTo(x,y));
		// Missing heroes are insertion-sorted by ascending rarity and, within equal rarity, by
		// higher affinity index first. For example, with [rarity 1, rarity 3], a rarity 2 entry
		// breaks at the second element and is inserted at index 1.
		foreach( var gsc in GSStaticData<GSCharacter>.data.Values )
		{
			if ( unitsOwned.Contains(gsc.classID) )
				continue;
			if ( string.IsNullOrEmpty(gsc.image) )
				continue;	// not fully configured?
			if ( !string.IsNullOrEmpty(affinity) && affinity != gsc.affinity )
				continue;	// filter by affinity
			var rarity = gsc.rarity;
			var aff = GSCharacter.affinities.IndexOf( gsc.affinity );
			var i = 0;
			foreach ( var gsc2 in sortedMissing )
			{
				if ( rarity < gsc2.rarity )
					break;
				if ( rarity == gsc2.rarity && aff > GSCharacter.affinities.IndexOf( gsc2.affinity ) )
					break;
				++i;
			}
			// The insert position is found before visibility is checked. Invisible entries are
			// then simply not inserted.
			if ( gsc.visible )
				sortedMissing.Insert(i,gsc);
		}
		foreach( Character c in sortedUnits )
		{
			var newListItem = listItem_Character.Instantiate(c, this.UnitSelected);
			m_heroScrollBox.AddItem(newListItem.GetComponent<RectTransform>());

			if(IntroTutorialManager.isTutorial)
			{
				// In the tutorial, each owned hero item gets its own Canvas with override sorting
				// order 2, plus a GraphicRaycaster. This draws it above default-order canvases and
				// keeps it clickable.
				Canvas listCanvas = newListItem.gameObject.AddComponent<Canvas>();
				newListItem.gameObject.AddComponent<GraphicRaycaster>();
				listCanvas.overrideSorting = true;
				listCanvas.sortingOrder = 2;
			}
		}

		foreach( GSCharacter c in sortedMissing )
		{
			var pooled = listItem_Character.Instantiate(c);
			m_heroScrollBox.AddItem(pooled.GetComponent<RectTransform>());
		}
		Debug.LogWarning( "hero grid count: "+m_heroScrollBox.GetCount() );

		// The count compares owned, filtered units against everything in the box. For example, 12
		// owned plus 30 missing gives "12 of 42 Unlocked".
		m_TxtHeroCount.text = unitsOwned.Count + " of " + m_heroScrollBox.GetCount() + " Unlocked";
	}
	#endregion
}

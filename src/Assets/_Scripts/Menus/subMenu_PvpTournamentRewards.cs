/*
 * Shows the reward table for one PvP tournament tier and a 3D preview of the hero found in that
 * tier's best reward bracket. OnEnable asks the brawl manager for the current brawl and opens on
 * its tier, or on tier 1 when there is none. The arrow buttons step displayedTier and redraw
 * through the same ShowTournamentRewards path. Each redraw rebuilds the scroll list. The hero
 * model is parented under the village's shared model anchor, so both a redraw and OnDisable
 * destroy that anchor's children.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

using DB;

public class subMenu_PvpTournamentRewards : GameMenu {

	[SerializeField]
	private RarityBanner m_RarityBanner;

	[SerializeField]
	private ScrollBox listRewards;

	[SerializeField]
	private Text txtTournyName;
	
	[SerializeField]
	private Text txtTrophyRange;

	[SerializeField]
	private Button buttArrowUp;
	
	[SerializeField]
	private Button buttArrowDown;

	/// <summary>
	/// Tier currently on screen. The arrow handlers change it before calling ShowTournamentRewards,
	/// which writes it back.
	/// </summary>
	int displayedTier;

    public Text characterName;

    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    public GameObject star4;
    public GameObject star5;

    /// <summary>
    /// Class of the most recently requested hero model. Async load callbacks compare against it so
    /// that a model for a tier the player has already left is destroyed instead of shown.
    /// </summary>
    int displayedClassID;

    List<GameObject> stars;

    bool m_Loading;

	void ShowTournamentRewards(int tournyTier)
	{
        stars = new List<GameObject>()
        {
            star1, star2, star3, star4, star5
        };

        displayedTier = tournyTier;

		listRewards.Clear();
		
		// The down arrow is enabled only above tier 1, and the up arrow only when the database has
		// a tier one higher, so stepping never reaches a missing tier.
		buttArrowDown.interactable = displayedTier > 1;

		buttArrowUp.interactable = PvpDB.GetPVPTier(displayedTier + 1) != null;
		
		List<PvpDB.pvpTournyReward> ptr = PvpDB.GetTournamentRewards(tournyTier);

		PvpDB.pvpTier pt = PvpDB.GetPVPTier(tournyTier);

		if (pt!=null)
		{
			txtTournyName.text = (pt.name + " league").ToUpper();

			// Tier ID 7 gets an open-ended range such as "3000+" instead of "min - max".
			if (pt.ID == 7)
				txtTrophyRange.text = string.Format("{0}+", pt.minTrophy);
			else
				txtTrophyRange.text = string.Format("{0} - {1}", pt.minTrophy, pt.maxTrophy);
		}

		// Flips on every row so list items alternate their styling.
		var alt = false;

		foreach (var ptr_item in ptr)
		{
            bool locked = false;

            listItem_PvpTournyWeekReward li = listItem_PvpTournyWeekReward.Instantiate(ptr_item.rankMin, ptr_item.rankMax, ptr_item.rewards, locked, alt);

			listRewards.AddItem(li.gameObject.GetComponent<RectTransform>());			

			alt = !alt;
		}
        // Picks the bracket with the smallest rankMin, the best placing: for brackets 1-1, 2-5 and
        // 6-10 it picks 1-1. Aggregate throws on an empty list, so a tier with no rewards stops
        // here.
        PvpDB.pvpTournyReward r = ptr.Aggregate((x, y) => x.rankMin < y.rankMin ? x : y);
        List<Item> items = new List<Item>();
        // Rewards are flattened through CraftingDB so that items nested inside bundles are also
        // checked for a hero.
        foreach (PvpDB.pvpTournyRewardItem mrt in r.rewards)
        {
            items.AddRange(CraftingDB.FlattenItem(mrt.itemID));
        }
        foreach(Item i in items)
        {
            // Only the first category-3 item is used. Its first attribute's val1 is read as a
            // class ID, and the loop breaks after it whether or not a character was found.
            if(i.category == 3)
            {
                int classID = DB.ItemDB.GetItemAttributes(i.ID)[0].val1;

                GSCharacter classChar = GSCharacter.ByClassID(classID);

                if (classChar != null)
                {

                    Vector3 offset = new Vector3(0f, 0.8f, 0f);

                    float scale = 0.8f;

                    characterName.text = classChar.displayName.ToUpper() + " " + classChar.name.ToUpper();

                    m_RarityBanner.Initialize(classChar);

                    for (int j=0; j < stars.Count; j++)
                    {
                        // Turns on the first stars up to the rarity: rarity 3 shows star1 to
                        // star3.
                        stars[j].SetActive(j < classChar.rarity);
                    }

                    // Clears any previous preview before loading a new one.
                    foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
                    {
                        GameObject.Destroy(child.gameObject);
                    }

                    displayedClassID = classID;

                    MenuModelLoader.Load3DModel(classID,VillageManager.Instance.m_HeroModelAnchor.transform, offset, Quaternion.Euler(0f, -30f, 0f), scale, GetComponentInParent<Canvas>().worldCamera, gameObject, (GameObject go) => {
                        if (go != null && gameObject != null)
                        {
                            go.name = "PVPTourny hero";
                            // Loading is asynchronous. If the tier changed meanwhile,
                            // displayedClassID no longer matches this load's classID and the model
                            // is discarded.
                            if(classID != displayedClassID)
                            {
                                GameObject.Destroy(go);
                            } else
                            {
                                MenuModelLoader.ClampHeight(go, scale, 5f);
                            }

                        }
                    });

                }
                break;
            }
        }
        StoryDB.DoTutorialStoryIfNotDone("PvP Rewards");

    }

	public void Button_ShowNextUp()
	{
		displayedTier++;
		ShowTournamentRewards(displayedTier);
	}

	public void Button_ShowNextDown()
	{
		displayedTier--;
		ShowTournamentRewards(displayedTier);
	}

	void OnEnable()
	{
        BrawlManager.Instance.GetBrawl((Brawl brawl) =>
        {
            ShowTournamentRewards(brawl != null ? brawl.tier : 1);

        }, false);
	}

	/// <summary>
	/// Clears the list and any hero model left under the shared anchor, so the model does not stay
	/// visible in the village after the menu closes.
	/// </summary>
	void OnDisable()
	{
		listRewards.Clear();
        foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    public void HideMenu() { gameObject.SetActive(false); }
}

/*
 * Fills one compact PvP leaderboard row from a user and a tier, either through the scroll-box
 * Setup(data) or through the static Instantiate, which loads and clones the prefab first.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_PvpLeaderboardMini : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserData>
{
    public Image currentPlayerGlow;

    public SpriteSwapper background;

    public SpriteSwapper rankBanner;
    public Text rank;

    public SpriteSwapper leagueIcon;
    public Text playerLevel;
    public Text playerName;
    public Text elo;

    private BrawlUser user;

    public void Setup(LeaderboardUserData data)
    { Setup(data.user, data.tier); }

    public static listItem_PvpLeaderboardMini Instantiate(BrawlUser user, int tier)
    {
        listItem_PvpLeaderboardMini newObj = Instantiate(Resources.Load<listItem_PvpLeaderboardMini>( ResourcePaths.LISTITEM_PVPLEADERBOARDMINI_RESOURCES_PATH ));
        newObj.Setup(user, tier);
        return newObj;
    }

    public void Setup(BrawlUser user, int tier)
    {
        // Keeps the user on the instance. Every shown field is set here, so calling Setup again on
        // a reused row overwrites the previous user's display.
        this.user = user;
        currentPlayerGlow.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);
        // Odd ranks use the Dark panel and even ranks the Light one, so rank 1 is dark and rank 2
        // is light.
        background.SetSprite("Bg_RoundedPanel_" + ((user.rank % 2 == 1) ? "Dark" : "Light"), false);
        // The banner shows only for ranks 1 to 3, and the switch below picks the medal sprite.
        // Other ranks leave the banner hidden, still holding whatever sprite it had.
        rankBanner.gameObject.SetActive(user.rank >= 1 && user.rank <= 3);
        switch(user.rank)
        {
            case 1:
                rankBanner.SetSprite("Medal_Gold-1", false);
                break;
            case 2:
                rankBanner.SetSprite("Medal_Silver-1", false);
                break;
            case 3:
                rankBanner.SetSprite("Medal_Bronze-1", false);
                break;
        }
        rank.text = user.rank + ".";
        leagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountIcon(tier), false);
        playerLevel.text = user.level + "";
        playerName.text = string.IsNullOrEmpty(user.username) ? "UnknownUser" : user.username;
        elo.text = GameUtil.FormatNumber(user.trophies);
    }

    void Start()
    {
	
    }
	
    void Update()
    {
	
    }
}

/// <summary>
/// Holds shared asset paths as static readonly strings, which menus use with Resources.Load and
/// with sprite setters. Values ending in a slash are folder prefixes that callers join to a file
/// name, as submenu_SummonOutOfKeys does with an item's img. The other values name a single asset.
/// Paths are written relative to a Resources folder with no file extension, the form Resources.Load
/// expects, and a path that doesn't match an asset makes Resources.Load return null. Fields are
/// readonly, so code can't reassign them at runtime.
/// </summary>
public class ResourcePaths 
{
    public static readonly string LISTITEM_UNIT_RESOURCES_PATH = "UI/ListItems/listItem_Unit";
    public static readonly string LISTITEM_CHARACTER_RESOURCES_PATH = "UI/ListItems/listItem_Character";
    public static readonly string LISTITEM_HERO_PIECE_RESOURCES_PATH = "UI/ListItems/listItem_HeroPiece";
    public static readonly string LISTITEM_HORIZONTALREWARD_RESOURCES_PATH = "UI/ListItems/listItem_HorizontalReward";
    public static readonly string LISTITEM_PVPMAINHORIZONTALREWARD_RESOURCES_PATH = "UI/ListItems/listItem_PvpMainHorizontalReward";
    public static readonly string LISTITEM_PVPTOURNYREWARD_RESOURCES_PATH = "UI/ListItems/listItem_PvpTournyWeekReward";
    public static readonly string LISTITEM_GENERIC_RESOURCES_PATH = "UI/ListItems/listItem_GenericItem";
    public static readonly string LISTITEM_SPECIALOFFER_RESOURCES_PATH = "UI/ListItems/listitem_SpecialOfferItem";
    public static readonly string LISTITEM_PET_RESOURCES_PATH = "UI/ListItems/ExpandListItem_Pet";
    /// <summary>
    /// submenu_Pets loads this prefab once per listed pet and instantiates it as a row. The string
    /// has to match the asset's name and location.
    /// </summary>
    public static readonly string LISTITEM_COLLECTIONPET_RESOURCES_PATH = "UI/ListItems/listITem_CollectionPet";
    public static readonly string LISTITEM_PETEGGS_RESOURCES_PATH = "UI/ListItems/ExpandListItem_PetEggs";
    public static readonly string LISTITEM_CHEST_RESOURCES_PATH = "UI/ListItems/listItem_Chest";
    public static readonly string LISTITEM_EXPCRYSTAL_RESOURCES_PATH = "UI/ListItems/listItem_ExpCrystal";
    public static readonly string LISTITEM_DAILYQUEST_RESOURCES_PATH = "UI/ListItems/listItem_DailyQuest";
    public static readonly string LISTITEM_PVPOPPONENT_RESOURCES_PATH = "UI/ListItems/listItem_PvpOpponent";
    public static readonly string LISTITEM_PVPBATTLELOG_RESOURCES_PATH = "UI/ListItems/listItem_PvpBattleLog";
    public static readonly string LISTITEM_UNITPVP_RESOURCES_PATH = "UI/ListItems/listItem_UnitPvp";
    public static readonly string LISTITEM_PVPLEADERBOARD_RESOURCES_PATH = "UI/ListItems/listItem_PvpLeaderboard";
    public static readonly string LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH = "UI/ListItems/listItem_PvpLeaderboardEnd";
    public static readonly string LISTITEM_PVPLEADERBOARDMINI_RESOURCES_PATH = "UI/ListItems/listItem_PvpLeaderboardMini";
    public static readonly string LISTITEM_LEAGUEHEADER_RESOURCES_PATH = "UI/ListItems/listItem_LeagueHeader";
    public static readonly string LISTITEM_DAILYREWARDS_RESOURCES_PATH = "UI/ListItems/listItem_DailyRewards";
    /// <summary>
    /// Used as a prefix for item images, so the file name is appended straight after the trailing
    /// slash.
    /// </summary>
    public static readonly string PATH_ITEM_AND_CURRENCY = "Sprites/Bundled/ItemAndCurrencyIcons/";
    public static readonly string LISTITEM_ANYTHING_RESOURCES_PATH = "UI/ListItems/listItem_Anything";
    public static readonly string PATH_HERO_ICONS = "Sprites/Bundled/Hero Icons/";
    public static readonly string PATH_PET_ICONS = "Sprites/Bundled/SpiritPet Icons/";
    /// <summary>
    /// Holds the same folder as PATH_ITEM_AND_CURRENCY.
    /// </summary>
    public static readonly string PATH_ITEM_ICONS = "Sprites/Bundled/ItemAndCurrencyIcons/";
    public static readonly string PATH_ITEM_PREFABS = "Prefabs/Items/";
    public static readonly string PATH_SKILL_ICONS = "Sprites/Bundled/Skill Icons/";


    public static readonly string PATH_PROPERTY_TYPE_ICONS = "Sprites/Bundled/Property Icons/";

    //SHOP PATHS
    public static readonly string PATH_SHOP_ITEM_AVATARS = "Sprites/Bundled/Store Icons/";

    //LEAGUE PATHS
    public static readonly string PATH_LEAGUE_ACCOUNT_ICON = "Sprites/Bundled/LeagueAccountIcons/";

    /// <summary>
    /// Names a single prefab, not a folder.
    /// </summary>
    public static readonly string PATH_STORY_MENU = "menus/menu_StoryPopup";

    public static readonly string PATH_BATTLE_LISTITEM = "UI/ListItems/listItem_BattlePortrait";

    public static readonly string PATH_STAMINA_ICONS = "Sprites/Bundled/Shared UI/Icons/";

	/// <summary>
	/// A full asset path rather than a folder prefix, so nothing is appended to it.
	/// </summary>
	public static readonly string PATH_QUICKLOOT_ICON = "Sprites/Bundled/ItemAndCurrencyIcons/UI_Eco_KitsuneToken";
}

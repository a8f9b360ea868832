/*
 * Shows an item the player lacks, with its icon, name, description and owned count, plus buttons
 * that lead to the shop. Both buttons open the shop menu asynchronously at its deals category and
 * close this menu right away, without waiting for the shop. Button_OpenShop also hides any
 * summoner menu and then switches the shop to its keys category.
 */
using UnityEngine;
using UnityEngine.UI;

public class submenu_SummonOutOfKeys : GameMenu
{
    [SerializeField] private SpriteSwapper				img;
	[SerializeField] private SpriteSwapper				costImg;

    [SerializeField] private Text						txtName;
    [SerializeField] private Text						txtDesc;
	[SerializeField] private Text						txtQ;
    [SerializeField] private Text						txtCostToBuy;

    [SerializeField] private GameObject                 buttBuy;
    [SerializeField] private GameObject					buttGoShop;

    public void Setup( Item targetItem, bool isBuyabble = true )
	{
		img.SetSprite( ResourcePaths.PATH_ITEM_AND_CURRENCY + targetItem.img );

		txtName.text = targetItem.name;
		txtDesc.text = targetItem.description;

        // An item missing from the inventory shows 0 rather than failing the dictionary lookup.
        if ( !BlitzHelper.currentUser.items.ContainsKey( targetItem.ID ) ) {
            txtQ.text = "0";
        } else {
            txtQ.text = "" + BlitzHelper.currentUser.items[targetItem.ID];
        }

        txtCostToBuy.text = "todo";

        // The buy button is never interactable after Setup.
        buttBuy.GetComponentInChildren<Button>().interactable = false;

        // isBuyabble shows or hides both button parents together.
        buttBuy.gameObject.SetActive( isBuyabble );
        buttGoShop.gameObject.SetActive( isBuyabble );
	}



    public void Button_OpenShop()
    {
		// Hides the summoner menu if one is active in the scene, so it doesn't stay behind the
		// shop.
		if ( FindObjectOfType<menu_HeroSummoner>() != null ) {
			FindObjectOfType<menu_HeroSummoner>().gameObject.SetActive( false );
		}

		//3. Open the STORE
		VillageManager.Instance.OpenMenuAsync<menu_Shop>( VillageManager.MenuType.Menu_Shop, delegate (menu_Shop menu) {
			menu.Setup( menu_Shop.StoreCategory.deals, false, false );
            // Runs after Setup inside the load callback, so the keys category replaces the deals
            // category that Setup was given.
            menu.SetMenuState( menu_Shop.StoreCategory.keys, false );
        } );

		//1.5 Close
		base.CloseMenu();
    }
    public void Button_BuyMissing()
    {
        //3. Open the STORE
        VillageManager.Instance.OpenMenuAsync<menu_Shop>( VillageManager.MenuType.Menu_Shop, delegate ( menu_Shop menu ) {
            menu.Setup( menu_Shop.StoreCategory.deals, false, false );
        } );

        //1.5 Close
        base.CloseMenu();

    }
}

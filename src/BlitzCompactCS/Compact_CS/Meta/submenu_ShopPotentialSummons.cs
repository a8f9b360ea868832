/*
 * Fills a scroll list with the characters that a store offer or a single item can summon, and
 * zooms the menu in and out. For a store offer, it flattens the offer's crafting table and keeps
 * items whose category is 4 and whose chance is above zero. For an item, it asks GSSummonGroup
 * directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB;

public class submenu_ShopPotentialSummons : GameMenu
{
	[SerializeField] private ScrollBox summonScrollList;
	[SerializeField] private Text txtHeader;
	[SerializeField] private Text txtDesc;

	private StoreDB.StoreObj m_StoreObj;

	public void Setup( StoreDB.StoreObj storeObj )
	{
		ZoopAnimation.StartZoop( this.gameObject, true );

		// A null offer still zooms the menu in, but the header and list keep their previous
		// contents.
		if ( storeObj == null )
			return;

		m_StoreObj = storeObj;

		txtHeader.text = storeObj.name;

		gameObject.SetActive( true );
		List<CraftingDB.QuantityChanceItem> craftList = CraftingDB.FlattenCraftQC( m_StoreObj.craftingID );

        //Fill the possible Summons
        List<GSCharacter> possibleSummons = new List<GSCharacter>();
		if ( ( craftList != null ) && ( craftList.Count > 0 ) ) {

			foreach ( CraftingDB.QuantityChanceItem qChance in craftList ) {
				// A character reachable through several matching items is added once per item, so
				// the list can repeat entries.
				if ( ItemDB.GetItem( qChance.item.ID ).category == 4 && qChance.chance > 0 ) {
					possibleSummons.AddRange( GSSummonGroup.CharactersForItemID(qChance.item.ID) );
				}
			}
		}

        FillScrollList( possibleSummons );
    }

	public void Setup( Item anItem )
	{
		ZoopAnimation.StartZoop( this.gameObject, true );

		txtHeader.text = anItem.name;

		gameObject.SetActive( true );
		List<GSCharacter> possibleSummons = GSSummonGroup.CharactersForItemID(anItem.ID);
		FillScrollList( possibleSummons );
	}
	private void FillScrollList( List<GSCharacter> possibleSummons )
	{
		summonScrollList.Clear();

		foreach (GSCharacter summon in possibleSummons ) {
			// Each entry is loaded from a literal path and instantiated as a new row, which the
			// summoned character's classID then fills.
			RectTransform rect = Instantiate( Resources.Load( "UI/ListItems/listItem_PossibleSummon") as GameObject).GetComponent<RectTransform>();
            rect.GetComponent<listItem_PossibleSummon>().Setup( summon.classID );
            summonScrollList.AddItem( rect );
        }
    }

	public override void CloseMenu()
	{
		ZoopAnimation.StartZoop( this.gameObject, false );
	}
}

using System.Collections.Generic;
using UnityEngine;

public class SummonItemsCache
{
    private Dictionary<string, GroupedSummonItem> m_GroupedSummonItems;
    public Dictionary<string, GroupedSummonItem> GroupedSummonItems
    {
        get
        {
            if ( m_GroupedSummonItems == null )
                Init();
            return m_GroupedSummonItems;
        }
    }

    public SummonItemsCache()
    {
        Init();
    }

    private void Init()
    {
        // When user items are null the dictionary stays null, and the GroupedSummonItems getter
        // retries Init on the next access.
        if ( BlitzHelper.currentUser.items != null )
            SortAndGroupItemsNew();
        else Debug.LogError( "[SUMMON ITEM CACHE] trying to init when user items are null!" );
    }

    //Here we add all items with SummonKey category and sort them into our grouped dict
    private void SortAndGroupItemsNew()
    {
        // Every known summon key starts with a count of 0, so groups exist even for keys the
        // player does not own.
        m_GroupedSummonItems = new Dictionary<string, GroupedSummonItem>();

        List<Item> summonKeyItems = DB.ItemDB.GetAllItemsInCategory( DB.ItemCategory.SummonKey );

        foreach ( Item item in summonKeyItems )
        {
            GSSummonKey keyInfo = GSSummonKey.ByItemID( item.ID );

            if ( keyInfo != null )
            {
                //Key is already in dictionary of grouped items
                if ( m_GroupedSummonItems.ContainsKey( item.name ) )
                {
                    //But item is not among already existing key instance possibilities (always should be, unless you want it to "ignore" item)
                    if ( !m_GroupedSummonItems[ item.name ].items.ContainsKey( item.ID ) )
                        m_GroupedSummonItems[ item.name ].items.Add( item.ID, 0 );
                }
                else
                {
                    // Groups are keyed by item name, so several item IDs that share a name fall
                    // into one group. hidden and sortOrder come from the first such ID only.
                    m_GroupedSummonItems.Add( item.name, new GroupedSummonItem( new Dictionary<int, int>() { { item.ID, 0 } }, keyInfo.hidden, keyInfo.sortOrder ) );
                }
            }
            else
            {
                Debug.LogWarning( "[DATA WARNING!] Trying to add item: " + item.ID + "[" + item.name + "] to summoning list, but it has no entry in GSSummonKey" );
                //Should never happen. It's possible to call this before GS
            }
        }

        //Next up, sync this list with what player actually has
        SyncListWithPlayerInventory();
    }

    private void SyncListWithPlayerInventory()
    {
        if ( BlitzHelper.currentUser.items != null )
        {
            //Here we're iterating through current player inventory and comparing it to groupedItems (which should already contain ALL items that are possible to have)
            foreach ( int itemID in BlitzHelper.currentUser.items.Keys )
            {
                Item item = DB.ItemDB.GetItem( itemID );
                if ( item.category == (int)ItemCategory.SummonKey )
                {
                    if ( GSSummonKey.ByItemID( itemID ) != null )
                    {
                        if ( m_GroupedSummonItems.ContainsKey( item.name ) )
                            m_GroupedSummonItems[ item.name ].items[ itemID ] = BlitzHelper.currentUser.items[ itemID ];
                        else
                            Debug.LogError( "[SUMMON CACHE] Trying to add item: " + itemID + " to summon cache from user inventory. Key doesn't exist in the groupedList" );
                    }
                    else
                    {
                        Debug.LogError( "[SUMMON CACHE] Trying to add item: " + itemID + " to summon cache from user inventory, but it has no entry in GSSummonKey" );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the groups only if the first Init failed. Otherwise it just refreshes the counts
    /// from the inventory.
    /// </summary>
    public void UpdateItems( Dictionary<int, int> newItems )
    {
        if ( m_GroupedSummonItems == null )
            Init();

        //Next up, sync this list with what player actually has
        SyncListWithPlayerInventory();
    }

    public class GroupedSummonItem
    {
        public Dictionary<int, int> items;
        public int hidden;
        public int sortOrder;

        public GroupedSummonItem( Dictionary<int, int> items, int hidden, int sortOrder )
        {
            this.items = items;
            this.hidden = hidden;
            this.sortOrder = sortOrder;
        }

        /// <summary>
        /// False for an empty group, or when every count is 0 or below.
        /// </summary>
        public bool userHasAnItem()
        {
            foreach ( int itemCount in items.Values )
            {
                if ( itemCount > 0 )
                    return true;
            }
            return false;
        }
    }
}

/*
 * Item ID and quantity pair, used by itemsAdded and chestItemAdded responses.
 */
namespace ServerObjects
{
    public class itemsAddedObj
    {
        public int itemID;
        public int quantity;
        
    	public itemsAddedObj(int itemID, int quantity)
    	{
    		this.itemID = itemID;
    		this.quantity = quantity;
    	}
    }
}

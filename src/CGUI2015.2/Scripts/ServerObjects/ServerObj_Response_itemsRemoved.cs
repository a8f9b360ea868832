/*
 * Item ID and quantity entry in the response's removedItems array.
 */
namespace ServerObjects
{
	public class itemsRemovedObj
	{
		public int itemID;
		public int quantity;
	}
}

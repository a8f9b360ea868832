/*
 * Key ID and quantity entry in the response's keysAdded array.
 */
namespace ServerObjects
{
	public class keyObj
	{
		public int keyID;
		public int quantity;
	}
}

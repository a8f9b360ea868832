/*
 * Plain holder of a pet ID, type ID and attribute ID.
 */
namespace ServerObjects
{
	public class PetAddedObj
	{
		public int petID;
		public int typeID;
		public int petAttribID;
	}
}

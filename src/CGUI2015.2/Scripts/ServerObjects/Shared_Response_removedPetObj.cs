/*
 * Pet removal record in petRemoved: pet, unit and sell value.
 */
namespace ServerObjects
{
	public class PetRemovedObj
	{
		public int petID;
		public int unitID;
		public int sellValue;
	}
}

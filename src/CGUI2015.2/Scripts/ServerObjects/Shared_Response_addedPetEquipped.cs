/*
 * Plain pair of a pet ID and a unit ID.
 */
namespace ServerObjects
{
    public class PetEquipped
    {
    	public int petID;
    	public int unitID;
    }
}

/*
 * Pet unequip entry in petsUnequipped: pet, unit and cost.
 */
namespace ServerObjects
{
    public class PetUnequippedObj
    {
        public int petID;
        public int unitID;
        public int cost;
    }
}

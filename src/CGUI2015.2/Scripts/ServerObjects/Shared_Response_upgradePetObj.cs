/*
 * Plain holder of a pet ID, attribute ID and star count.
 */
namespace ServerObjects
{
    public class PetUpgradedObj
    {
        public int petID;
        public int petAttribID;
        public int stars;
    }
}

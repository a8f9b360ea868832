/*
 * Key ID and quantity tied to a unit, from unitKeysAdded.
 */
namespace ServerObjects
{
    public class unitKeyAddObj
    {
        public int keyID;
        public int quantity;
        public int unitID;
    }

}

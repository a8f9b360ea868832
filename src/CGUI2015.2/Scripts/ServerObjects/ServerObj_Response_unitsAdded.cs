/*
 * Unit record used as unitsAdded values and as unitData in the server response.
 */
using System.Collections.Generic;

namespace ServerObjects
{
    public class unitDataObj
    {
        public int unitID;
        public int classID;
        public int exp;
        public int rank;
        public string name;
        public Dictionary<int, int> unitKeys;

        /*
		 * unitKeys = <keyID,keyQuantity>
		 */
    }
}

/*
 * Unit experience result from unitExp: unit ID, exp and level.
 */
namespace ServerObjects
{
	public class unitexpResponseObj
	{
		public int unitID;
		public int exp, level;
	}
}

/*
 * Plain data holder pairing an integer id with an experience value.
 */
namespace ServerObjects
{
	public class UnitExp
	{
		public int id;
		public int exp;
	}
}

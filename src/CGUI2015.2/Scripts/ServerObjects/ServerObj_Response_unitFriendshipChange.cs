/*
 * Plain holder of two class IDs and an exp value.
 */
namespace ServerObjects
{
	public class FriendshipObj
	{
		public int classID1, classID2, exp;
	}
}

/// <summary>
/// The three heroes whose tokens the shop sells today, and how many of each the player bought.
/// </summary>
public class DailyShopHero {
	public int classID1;
	public int classID2;
	public int classID3;
	public int boughtQ1;
	public int boughtQ2;
	public int boughtQ3;
	public long resetTS;

	/// <summary>
	/// How many tokens of the given class the player bought today (0 if it is not on sale).
	/// </summary>
	public int GetBoughtQ(int classID) {
		if (classID == classID1) {
			return boughtQ1;
		}
		if (classID == classID2) {
			return boughtQ2;
		}
		if (classID == classID3) {
			return boughtQ3;
		}
		return 0;
	}
}

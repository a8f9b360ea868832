using System.Collections.Generic;

/// <summary>
/// A hero the player owns, as the server sends it (login reply's units, keyed by unit ID).
/// </summary>
public class Unit {
	public int unitID;
	public int classID;
	public int level;
	public int exp;
	public int rank;
	public string name;
	public Dictionary<int, int> unitKeys;

	public Unit(int unitID, int classID, int level, int exp, int rank, string name, Dictionary<int, int> unitKeys) {
		this.unitID = unitID;
		this.classID = classID;
		this.level = level;
		this.exp = exp;
		this.rank = rank;
		this.name = name;
		this.unitKeys = unitKeys;
	}
}

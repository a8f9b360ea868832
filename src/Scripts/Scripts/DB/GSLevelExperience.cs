/*
 * Holds one row per level with cumulative (Total) and incremental (ToNext) experience thresholds
 * for rarities 1 through 5, kept in the GSStaticData table under ids such as "level 7".
 */
using System;
using UnityEngine;

[Serializable]
public class GSLevelExperience : GSStaticData<GSLevelExperience> {
	public int level;
	public int commonTotal ;
	public int commonToNext;
	public int rareTotal;
	public int rareToNext ;
	public int veryRareTotal;
	public int veryRareToNext ;
	public int epicTotal;
	public int epicToNext ;
	public int legendaryTotal;
	public int legendaryToNext ;

	public int toNext(int rarity) {
		switch (rarity) {
		case 1: return commonToNext;
		case 2: return rareToNext;
		case 3: return veryRareToNext;
		case 4: return epicToNext;
		case 5: return legendaryToNext;
		}
		Debug.LogError("Unsupported rarity: " + rarity);
		return 0;
	}

	public int total(int rarity) {
		switch (rarity) {
		case 1: return commonTotal;
		case 2: return rareTotal;
		case 3: return veryRareTotal;
		case 4: return epicTotal;
		case 5: return legendaryTotal;
		}
		Debug.LogError("Unsupported rarity: " + rarity);
		return 0;
	}

	/// <summary>
	/// The built id has to match a row id exactly. A missing row makes ByID return null, and the
	/// chained call then throws.
	/// </summary>
	public static int toNext(int level, int rarity) {
		return ByID("level " + level).toNext(rarity);
	}

	public static int total(int level, int rarity) {
		return ByID("level " + level).total(rarity);
	}

    /// <summary>
    /// Keeps the highest level whose total the experience reaches, whatever order the rows are in.
    /// For example, totals 0, 100 and 300 with experience 250 yield level 2. An unsupported rarity
    /// makes total return 0, so every row then qualifies.
    /// </summary>
    public static int levelFromExperience(int rarity, int experience) {
        int resultLevel = 0;
        foreach (GSLevelExperience lvlExp in data.Values)
        {
            if (experience >= lvlExp.total(rarity) && lvlExp.level > resultLevel)
            {
                resultLevel = lvlExp.level;
            }
        }
        if (resultLevel == 0)
        {
            Debug.LogError("Could not find the level from experience for rarity " + rarity + " and experience " + experience);
        }

        return resultLevel;
	}
}

/*
 * Maps each feature name to the player level that unlocks it. ByFeature builds the lookup from the
 * loaded rows on its first call and reuses it after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class GSLevelUnlock : GSStaticData<GSLevelUnlock>
{
    public int level;
    public string feature;

    public GSLevelUnlock()
    {

    }

    private static Dictionary<string, int> byFeature = null;
    public static int ByFeature(string featureRequested)
    {
        if(byFeature == null)
        {
            byFeature = new Dictionary<string, int>(data.Count);
            foreach (GSLevelUnlock levelUnlock in data.Values)
            {
                // If two rows share a feature, the later one overwrites the earlier.
                byFeature[levelUnlock.feature] = levelUnlock.level;
            }
        }

        if (byFeature.ContainsKey(featureRequested))
            return byFeature[featureRequested];

        // A feature with no row yields 0.
        return 0;
    }
}

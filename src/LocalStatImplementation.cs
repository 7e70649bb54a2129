/*
 * Reads stats from the JSON save by Id, or by name as a fallback. Reset clears the stats through
 * StatManager, and updates do nothing here.
 */
using UnityEngine;

public class LocalStatImplementation : PlatformDependentStatImplementation
{
    protected override void LoadStats_Internal()
    {
        var loadedStats = JsonUtility.FromJson<StringIntDictionary>(SaveData.GetString(SaveDataDefines.SavedStats));
        if (loadedStats == null)
            return;

        foreach (StatItem _stat in StatManager.Stats)
        {
            if (loadedStats.ContainsKey(_stat.Id))
            {
                // Here SetValue gets false as its second argument; the GOG listener passes true
                // for online values.
                _stat.SetValue(loadedStats[_stat.Id], false);
            }
            //Try loading by name instead
            else if (loadedStats.ContainsKey(_stat.name))
            {
                _stat.SetValue(loadedStats[_stat.name], false);
            }
        }
    }

    /// <summary>
    /// Only local stat state is reset here.
    /// </summary>
    protected override void ResetStats_internal()
    {
        StatManager.ResetStats();
    }

    protected override void UpdateStats_Internal()
    {
    }

    protected override void UpdateStat_Internal(StatItem stat)
    {
    }
}

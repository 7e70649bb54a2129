/*
 * Keeps milestone counters in memory, one per MilestoneTrackerID, and can restore them from a
 * saved string of Name=value pairs joined by '|'. UpdateMilestoneTracker adds to a counter,
 * SetMilestoneTracker overwrites it, and ResetStats sets each enum member's counter to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;


/// <summary>
/// Tracks milestone statistics
/// </summary>
public static class StatTracker
{
    public enum MilestoneTrackerID
    {
        KILLS,
    }

    /// <summary>
    /// Each enum member needs an entry here, because the += in UpdateMilestoneTracker reads the
    /// indexer, which throws KeyNotFoundException for a missing key.
    /// </summary>
    public static Dictionary<MilestoneTrackerID, int> TrackedMilestones = new Dictionary<MilestoneTrackerID, int>() { { MilestoneTrackerID.KILLS, 0 } };

    const string PLAYERPREFS_STATS_KEY = "stats";
    const char seperator = '|';

    public static void Load()
    {
        // Without a saved key, the counters keep their current values.
        if (SaveData.HasKey(PLAYERPREFS_STATS_KEY))
        {
            string saveString = SaveData.GetString(PLAYERPREFS_STATS_KEY, "");
            bool saveStringLoadSuccess = true;
            // Only an empty string clears the flag. A malformed pair throws from Enum.Parse,
            // int.Parse or the array index instead.
            LoadFromString(saveString, ref saveStringLoadSuccess);

            if (!saveStringLoadSuccess)
                Debug.LogWarning("Could not load stats save file");
        }
    }

    public static void UpdateMilestoneTracker(MilestoneTrackerID id, int value, ZENMERENPlayer player) // player null = update all players
    {
        int uniqueTrackedValue = 0;
        TrackedMilestones[id] += value;
        uniqueTrackedValue = TrackedMilestones[id];

        Log("Added " + value + " to " + id.ToString() + " = " + uniqueTrackedValue + " for player " + (player ? player.name : " -all players-"));
    }

    public static void ResetStats ()
    {
        foreach (MilestoneTrackerID milestone in Enum.GetValues(typeof(MilestoneTrackerID)))
        {
            TrackedMilestones[milestone] = 0;
        }
    }

    static void CheckAchievement(string id, MilestoneTrackerID trackedID)
    {
    }

    public static void SetMilestoneTracker(MilestoneTrackerID id, int value, bool updateSteam = false)
    {
        TrackedMilestones[id] = value;
    }

    /// <summary>
    /// Loads stats from given string
    /// </summary>
    /// <param name="s"></param>
    /// <param name="validSave"></param>
    static void LoadFromString(string s, ref bool validSave)
    {
        Log("LoadFromString " + s);

        if (string.IsNullOrEmpty(s))
        {
            validSave = false;
            Debug.LogWarning("Invalid settings save string");
            return;
        }

        // For example, "KILLS=12" gives one part, which splits at '=' into "KILLS" and "12" and
        // sets the KILLS counter to 12. A name that is not in the enum makes Enum.Parse throw.
        string[] splitSaveString = s.Split(seperator);

        for (int i = 0; i <splitSaveString.Length; i++)
        {
            string saveContent = splitSaveString[i];

            // Contents are split to enum, value
            string[] splitContents = saveContent.Split('=');

            TrackedMilestones[(MilestoneTrackerID)Enum.Parse(typeof(MilestoneTrackerID), splitContents[0])] = int.Parse(splitContents[1]);
        }
    }

    /// <summary>
    /// Converts current stats to a string to be saved
    /// </summary>
    /// <returns></returns>
    static string SaveToString()
    {
        string contentString = "";

        foreach (KeyValuePair<MilestoneTrackerID, int> content in TrackedMilestones)
        {
            string contentValueString = content.Key.ToString() + "=" + content.Value.ToString();

            // The separator goes only between pairs, so a single counter at 5 gives "KILLS=5" with
            // no trailing '|'.
            if (contentString != "")
            {
                contentString += seperator;
            }

            contentString += contentValueString;
        }

        return contentString;
    }

    static void Log(string message)
    {
    }
}

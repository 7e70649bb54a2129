/*
 * Counts how many times each versus level has been played and reports the most played one. The
 * table is seeded with zero for every versus level. Each level-end event adds one to the current
 * versus level if it is listed, then raises the update event. Counts persist as JSON, and loading
 * matches saved entries back to live levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class FavouriteVersusMapPlayCountTracker
{
    /// <summary>
    /// Play count per versus level description; keys are the live level objects, not saved copies.
    /// </summary>
    private LevelDescriptionIntDictionary _versusMapsPlayCounts = new LevelDescriptionIntDictionary();

    public delegate void OnPlayCountUpdated();
    public OnPlayCountUpdated OnPlayCountUpdatedEvent;

    public FavouriteVersusMapPlayCountTracker()
    {
        FillInitialDictionary();

        LevelManager.OnLevelEnded += OnQuit;
    }

    protected void FillInitialDictionary()
    {
        foreach (LevelDescription versusLevel in LevelCollection.VersusLevels)
        {
            if (!_versusMapsPlayCounts.ContainsKey(versusLevel))
            {
                _versusMapsPlayCounts.Add(versusLevel, 0); ;
            }
        }
    }

    public void SaveVersusLevelsPlayCount()
    {
        SaveData.SetString(SaveDataDefines.VersusMapPlayCountTracker, JsonUtility.ToJson(_versusMapsPlayCounts));
    }

    public void LoadVersusLevelPlayCount()
    {
        LevelDescriptionIntDictionary loadedData = JsonUtility.FromJson<LevelDescriptionIntDictionary>(SaveData.GetString(SaveDataDefines.VersusMapPlayCountTracker));
        // A null parse keeps the current counts.
        if (loadedData == null)
        {
            return;
        }

        foreach (KeyValuePair<LevelDescription, int> playerVersusMapPair in loadedData)
        {
            // The saved keys are copies of the level descriptions, so they are matched by UniqueID.
            LevelDescription versusLevel = LevelCollection.GetLevelFromUniqueID(playerVersusMapPair.Key.UniqueID);
            // Saved levels that no longer resolve or are not in the versus table are ignored.
            if (versusLevel != null && _versusMapsPlayCounts.ContainsKey(versusLevel))
            {
                _versusMapsPlayCounts[versusLevel] = playerVersusMapPair.Value;
            }
        }
    }

    private void OnQuit()
    {
        // If the ended level has no versus description, or it is not in the table, nothing is
        // counted.
        LevelDescription playedMap = LevelCollection.GetCurrentVersusLevelDescription();
        if (playedMap != null && _versusMapsPlayCounts.ContainsKey(playedMap))
        {
            _versusMapsPlayCounts[playedMap]++;
            OnPlayCountUpdatedEvent?.Invoke();
        }
    }

    public void ResetVersusLevelsPlayCount()
    {
        foreach (LevelDescription versusLevel in new List<LevelDescription>(_versusMapsPlayCounts.Keys))
        {
            _versusMapsPlayCounts[versusLevel] = 0;
        }

        SaveVersusLevelsPlayCount();
    }

    public LevelDescription FavouriteVersusLevel()
    {
        // Starting at zero with a strict comparison means an unplayed table returns null and ties
        // keep the first level found.
        int favouritePlayCount = 0;
        LevelDescription favouriteVersusLevel = null;
        foreach (var playerVersusMapPair in _versusMapsPlayCounts)
        {
            if (playerVersusMapPair.Value > favouritePlayCount)
            {
                favouritePlayCount = playerVersusMapPair.Value;
                favouriteVersusLevel = playerVersusMapPair.Key;
            }
        }

        return favouriteVersusLevel;
    }
}

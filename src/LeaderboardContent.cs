/*
 * Builds a ten-row leaderboard view from downloaded entries, filling ranks past the list with
 * zero-score placeholder rows, and sends the local player's entry, found or not, to a dedicated
 * row.
 */
using System.Collections.Generic;
using UnityEngine;

//Controller for the leaderboard content. For me this is actually the leaderboard view
//The actual content is the leaderboard entries
public class LeaderboardContent : MonoBehaviour
{
    [SerializeField]
    private GameObject _leaderboardEntryPrefab;
    [SerializeField]
    private LeaderboardTypes _type;

    [SerializeField]
    private bool _isTimeScore;

    [SerializeField]
    private LeaderboardEntry _localPlayerEntry;

    [SerializeField] private List<string> _pregeneratedNames = new List<string>();

    private void Start()
    {
        // Destroys only this component, not its GameObject, as soon as Start runs.
        Destroy(this);
    }
    
    //Initialize leaderboard with data
    private void OnLeaderboardDownloaded(List<SteamLeaderboardEntry> entries)
    {
        // Always builds exactly ten rows under this transform, whatever the entry count.
        for (int i = 0; i < 10; i++)
        {
            var entryObject = Instantiate(_leaderboardEntryPrefab, this.transform);
            var entryUI = entryObject.GetComponent<LeaderboardEntry>();
            if (entries.Count > i)
            {
                entryUI.Initialize(entries[i], _isTimeScore);
            }
            else
            {
                // The placeholder rank is i + 1. Its name index starts at 0 after the last real
                // entry: with 3 entries, rank 4 takes name 0 and rank 5 takes name 1. "Empty" is
                // used when the name list has no more than i items.
                SteamLeaderboardEntry emptyEntry = new SteamLeaderboardEntry
                {
                    Position = i + 1,
                    Score = 0,
                    Username = _pregeneratedNames.Count > i ? _pregeneratedNames[i - entries.Count] : "Empty",
                };
                entryUI.Initialize(emptyEntry, _isTimeScore);
            }
        }
    }

    //Initialize local client
    private void OnLocalUserLeaderboardPositionDownloaded(SteamLeaderboardEntry entry)
    {
        _localPlayerEntry.Initialize(entry, _isTimeScore);
    }

    private void OnLocalUserHasNoEntry(SteamLeaderboardEntry entry)
    {
        _localPlayerEntry.Initialize(entry, _isTimeScore);
    }
}

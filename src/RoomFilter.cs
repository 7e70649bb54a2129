/*
 * Filters the room list in two ways. ToString builds a Photon SQL-style lobby filter on the name
 * and game mode properties, and Filter checks one RoomInfo locally for free slots and open state.
 */
using System;
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;

public struct RoomFilter
{
    private const string GAME_MODE_PROPERTY = "C5";

    public string Name;
    public GameModeFilterSetting GameMode;
    public bool ShowPrivate;
    public bool ShowFull;
    
    public override string ToString()
    {
        // The name is matched as a substring of C0, and double quotes are doubled so they stay
        // inside the quoted literal, so a"b becomes %a""b%.
        string filterWhere;

        // Filter by name
        filterWhere = "C0 LIKE \"%" + (Name ?? string.Empty).Replace("\"", "\"\"") + "%\"";

        // Filter by gamemode
        if (GameMode != GameModeFilterSetting.All)
        {
            filterWhere += " AND ";
            switch (GameMode)
            {
                case GameModeFilterSetting.Campaign:
                    filterWhere += GAME_MODE_PROPERTY + " = 0" + ((int) GameModeType.CAMPAIGN);
                    break;
                case GameModeFilterSetting.Versus:
                    filterWhere += GAME_MODE_PROPERTY + " <> 0" + ((int) GameModeType.CAMPAIGN);
                    break;
            }
        }

        return filterWhere;
    }

    public bool Filter(RoomInfo room)
    {
        if (room == null)
        {
            return false;
        }

        // A null room never passes.
        return (ShowFull || room.PlayerCount < room.MaxPlayers) && (ShowPrivate || room.IsOpen);
    }
}

/*
 * Keeps a key-value map of rich presence entries and offers static helpers that go through a
 * lazily created GOGRichPresenceImplementation singleton. The status helpers build text from
 * localized terms and write it under the "status" key; the room code goes under "connect". The
 * virtual Set, Clear and Remove methods are the only places the map changes, so a subclass
 * overrides them to copy each change to a platform. ConsumeLaunchRoomCode returns null at this
 * level.
 */
using System.Collections.Generic;
using I2.Loc;

public class GenericRichPresenceImplementation
{
    protected const string PRESENCE_KEY_STATUS = "status";
    protected const string PRESENCE_KEY_CONNECT = "connect";

    protected static GenericRichPresenceImplementation _instance;
    public static GenericRichPresenceImplementation Instance
    {
        get
        {
            // The first access creates the instance, and later accesses reuse it.
            if(_instance == null)
            {
                _instance = new GOGRichPresenceImplementation();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Setting a key that already exists overwrites its value.
    /// </summary>
    protected Dictionary<string, string> _currentRichPresence = new Dictionary<string, string>();


    /// <summary>
    /// The terms are turned into text with ToString each time a helper builds a status.
    /// </summary>
    protected LocalizedString _lobbyString = new LocalizedString("General/LOBBY");
    protected LocalizedString _mainMenuString = new LocalizedString("General/MAIN_MENU");
    protected LocalizedString _playingString = new LocalizedString("Online/STATUS_PLAYING");
    protected LocalizedString _playingOfflineString = new LocalizedString("Online/STATUS_PLAYING_OFFLINE");

    #region Static Helper Methods

    public static void SetInLobby(int playerCount, int maxPlayerCount)
    {
        Instance.SetInLobby_Implementation(playerCount, maxPlayerCount);
    }

    public static void SetPlaying()
    {
        Instance.SetPlaying_Implementation();
    }

    public static void SetPlayingOffline()
    {
        Instance.SetPlayingOffline_Implementation();
    }

    public static void SetInMainMenu()
    {
        Instance.SetInMainMenu_Implementation();
    }

    public static void SetRoomCode(string roomCode)
    {
        Instance.SetRoomCode_Implementation(roomCode);
    }

    public static void SetRichPresence(string key, string value)
    {
        Instance.SetRichPresence_Implementation(key, value);
    }

    public static void ClearRichPresence()
    {
        Instance.ClearRichPresence_Implementation();
    }

    public static void RemoveRichPresence(string key)
    {
        Instance.RemoveRichPresence_Implementation(key);
    }

    public static string ConsumeLaunchRoomCode()
    {
        return Instance.ConsumeLaunchRoomCode_Implementation();
    }

    #endregion

    #region Implementations

    protected virtual void SetRoomCode_Implementation(string roomCode)
    {
        // For example, roomCode "ABCDE" stores "Room:ABCDE" under "connect", which is the shape
        // the GOG ConsumeLaunchRoomCode parses.
        SetRichPresence_Implementation(PRESENCE_KEY_CONNECT, "Room:" + roomCode);
    }

    protected virtual void SetInLobby_Implementation(int playerCount, int maxPlayerCount)
    {
        // For example, 2 players of 4 gives the lobby text followed by " (2/4)".
        SetRichPresence_Implementation(PRESENCE_KEY_STATUS, _lobbyString.ToString() + " (" + playerCount + "/" + maxPlayerCount + ")");
    }

    protected virtual void SetPlaying_Implementation()
    {
        SetRichPresence_Implementation(PRESENCE_KEY_STATUS, _playingString.ToString());
    }

    protected virtual void SetPlayingOffline_Implementation()
    {
        SetRichPresence_Implementation(PRESENCE_KEY_STATUS, _playingOfflineString.ToString());
    }

    protected virtual void SetInMainMenu_Implementation()
    {
        // This goes through the static helper and so through Instance. It clears every entry,
        // including "connect", before the main menu status is set.
        ClearRichPresence();
        SetRichPresence_Implementation(PRESENCE_KEY_STATUS, _mainMenuString.ToString());
    }

    protected virtual void SetRichPresence_Implementation(string key, string value)
    {
        _currentRichPresence[key] = value;
    }

    protected virtual void ClearRichPresence_Implementation()
    {
        _currentRichPresence.Clear();
    }

    protected virtual void RemoveRichPresence_Implementation(string key)
    {
        // Removing a key that is not present leaves the map unchanged.
        _currentRichPresence.Remove(key);
    }

    protected virtual string ConsumeLaunchRoomCode_Implementation()
    {
        return null;
    }

    #endregion
}

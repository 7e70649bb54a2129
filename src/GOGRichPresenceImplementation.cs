/*
 * Mirrors rich presence to GOG Galaxy. Each override first updates the base dictionary and then
 * sends the change to Galaxy Friends only while the user is logged on, so the local map stays
 * current even when offline. It also reads a room code from the launch command line once.
 */
using System;
using Galaxy.Api;

public class GOGRichPresenceImplementation : GenericRichPresenceImplementation
{
    protected override void SetRichPresence_Implementation(string key, string value)
    {
        base.SetRichPresence_Implementation(key, value);
        if (GalaxyInstance.User().IsLoggedOn())
            GalaxyInstance.Friends().SetRichPresence(key, value);
    }

    protected override void ClearRichPresence_Implementation()
    {
        base.ClearRichPresence_Implementation();
        if (GalaxyInstance.User().IsLoggedOn())
            GalaxyInstance.Friends().ClearRichPresence();
    }

    protected override void RemoveRichPresence_Implementation(string key)
    {
        base.RemoveRichPresence_Implementation(key);
        // Galaxy has no separate remove call here, so the key is set to null.
        if (GalaxyInstance.User().IsLoggedOn())
            GalaxyInstance.Friends().SetRichPresence(key, null);
    }

    private bool _requestedCommandLineOnce;

    protected override string ConsumeLaunchRoomCode_Implementation()
    {
        // Only the first call scans the arguments; every later call returns null, even when
        // nothing was found.
        if (_requestedCommandLineOnce)
            return null;

        _requestedCommandLineOnce = true;

        var roomCodeLength = 10;

        string[] args = Environment.GetCommandLineArgs();
        foreach (string arg in args)
        {
            string[] argSplit = arg.Split(':');
            // An argument matches if it holds exactly one colon and is exactly 10 characters long.
            // For example, "Room:ABCDE" splits into "Room" and "ABCDE" and returns "ABCDE". The
            // text before the colon is not checked.
            if (argSplit.Length == 2 && arg.Length == roomCodeLength)
            {
                return argSplit[1];
            }
        }

        return null;
    }
}

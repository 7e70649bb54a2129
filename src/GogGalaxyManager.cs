using Galaxy.Api;

/// <summary>
/// Starts GOG Galaxy at start-up: initializes it, registers the listener for the sign-in (which
/// then loads achievements and stats) and signs the user in.
/// </summary>
public static class GogGalaxyManager
{
    // The game's Galaxy client credentials are not part of these scripts.
    private const string CLIENT_ID = "";
    private const string CLIENT_SECRET = "";

    private static AuthenticationListener _authListener;

    public static void Init()
    {
        if (_authListener != null)
            return;

        GalaxyInstance.Init(new InitParams(CLIENT_ID, CLIENT_SECRET));
        _authListener = new AuthenticationListener();
        GalaxyInstance.User().SignInGalaxy();
    }
}

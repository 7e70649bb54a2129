// Stand-in for GOG Galaxy's friends interface (plain: keeps the rich presence the game sets; no overlay
// opens; the signed-in user's persona name is "Player").
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class IFriends
    {
        private const string SignedInPersonaName = "Player";

        private readonly Dictionary<string, string> _richPresence = new Dictionary<string, string>();

        internal IFriends()
        {
        }

        public void SetRichPresence(string key, string value)
        {
            if (value == null)
            {
                _richPresence.Remove(key);
            }
            else
            {
                _richPresence[key] = value;
            }
        }

        public void ClearRichPresence()
        {
            _richPresence.Clear();
        }

        public string GetPersonaName()
        {
            return GalaxyInstance.User().SignedIn() ? SignedInPersonaName : "";
        }

        // No overlay opens; the connection string it would carry is kept (GalaxyStandIn).
        public void ShowOverlayInviteDialog(string connectionString)
        {
            InviteConnectionString = connectionString;
        }

        internal string InviteConnectionString { get; private set; }
    }
}

// Stand-in for GOG Galaxy's user interface (plain sign-in: SignInGalaxy succeeds, on a later frame, once
// GalaxyInstance.Init has been called, and fails otherwise; nothing is online).
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class IUser
    {
        private const ulong SignedInUserId = 1;

        private GalaxyID _galaxyID;

        internal IUser()
        {
        }

        public bool SignedIn()
        {
            return _galaxyID != null;
        }

        /// <summary>
        /// In this stub this answers the same as SignedIn, unlike Galaxy, where a user signed in
        /// offline is not logged on to its online services.
        /// </summary>
        public bool IsLoggedOn()
        {
            return _galaxyID != null;
        }

        public GalaxyID GetGalaxyID()
        {
            return _galaxyID;
        }

        public void SignInGalaxy(bool requireOnline = false, IAuthListener listener = null)
        {
            bool success = GalaxyInstance.Initialized;
            GalaxyCallbacks.Queue(() =>
            {
                if (success && _galaxyID == null)
                {
                    _galaxyID = new GalaxyID(SignedInUserId);
                }
                List<IAuthListener> listeners = new List<IAuthListener>(GlobalAuthListener.Registered);
                if (listener != null)
                {
                    listeners.Add(listener);
                }
                foreach (IAuthListener target in listeners)
                {
                    if (success)
                    {
                        target.OnAuthSuccess();
                    }
                    else
                    {
                        target.OnAuthFailure(IAuthListener.FailureReason.FAILURE_REASON_UNDEFINED);
                    }
                }
            });
        }
    }
}

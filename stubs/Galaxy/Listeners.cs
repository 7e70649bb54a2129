// Stand-in for GOG Galaxy's listener base classes (plain: global listeners register themselves when
// made; callbacks come from the stand-in on a later frame).
using System.Collections.Generic;

namespace Galaxy.Api
{
    public abstract class IAuthListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED
        }

        public abstract void OnAuthSuccess();

        public abstract void OnAuthFailure(FailureReason failureReason);

        public abstract void OnAuthLost();
    }

    public abstract class GlobalAuthListener : IAuthListener
    {
        internal static readonly List<GlobalAuthListener> Registered = new List<GlobalAuthListener>();

        protected GlobalAuthListener()
        {
            // Nothing in this stub ever takes a listener off this list, unlike Galaxy, whose
            // global listeners unregister themselves when disposed.
            Registered.Add(this);
        }
    }

    public abstract class IOverlayVisibilityChangeListener
    {
        public abstract void OnOverlayVisibilityChanged(bool overlayVisible);
    }

    public abstract class GlobalOverlayVisibilityChangeListener : IOverlayVisibilityChangeListener
    {
        internal static readonly List<GlobalOverlayVisibilityChangeListener> Registered = new List<GlobalOverlayVisibilityChangeListener>();

        protected GlobalOverlayVisibilityChangeListener()
        {
            Registered.Add(this);
        }
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }
}

// Stand-in for the Rewired input library's UnityUI integration RewiredStandaloneInputModule, the UI
// input module fed by Rewired players (plain: it keeps its settings; the UI stand-in has no pointer,
// submit or move events, so processing sends nothing).
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        [SerializeField]
        private string horizontalAxis = "UIHorizontal";

        [SerializeField]
        private string verticalAxis = "UIVertical";

        [SerializeField]
        private bool useAllRewiredGamePlayers;

        [SerializeField]
        private bool usePlayingPlayersOnly;

        [SerializeField]
        private int[] rewiredPlayerIds = { 0 };

        [SerializeField]
        private bool m_allowMouseInput = true;

        public bool UseAllRewiredGamePlayers
        {
            get { return useAllRewiredGamePlayers; }
            set { useAllRewiredGamePlayers = value; }
        }

        public bool UsePlayingPlayersOnly
        {
            get { return usePlayingPlayersOnly; }
            set { usePlayingPlayersOnly = value; }
        }

        public int[] RewiredPlayerIds
        {
            get { return rewiredPlayerIds; }
            set { rewiredPlayerIds = value; }
        }

        public bool allowMouseInput
        {
            get { return m_allowMouseInput; }
            set { m_allowMouseInput = value; }
        }

        /// <summary>The id of the horizontal navigation action (-1 when no action has that name).</summary>
        public int HorizontalActionId => ActionId(horizontalAxis);

        /// <summary>The id of the vertical navigation action (-1 when no action has that name).</summary>
        public int VerticalActionId => ActionId(verticalAxis);

        /// <summary>Called by the EventSystem every frame; there are no UI events to send.</summary>
        public override void Process()
        {
        }

        private static int ActionId(string actionName)
        {
            int actionId;
            return ReInput.TryGetActionId(actionName, out actionId) ? actionId : -1;
        }
    }
}

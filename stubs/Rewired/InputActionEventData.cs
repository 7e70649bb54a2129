// Stand-in for the Rewired input library's InputActionEventData, passed to input event delegates.
namespace Rewired
{
    public struct InputActionEventData
    {
        internal InputActionEventData(Player player, int actionId)
        {
            this.player = player;
            this.actionId = actionId;
        }

        public Player player { get; }

        public int actionId { get; }

        public bool GetButtonDown()
        {
            return player != null && player.GetButtonDown(actionId);
        }
    }
}

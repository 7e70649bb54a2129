// Stand-in for Photon Realtime's RaiseEventOptions (who an event goes to).
namespace Photon.Realtime
{
    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }
}

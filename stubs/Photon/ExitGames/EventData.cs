// Stand-in for Photon's ExitGames.Client.Photon.EventData (an event as its listeners receive it).
namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }
}

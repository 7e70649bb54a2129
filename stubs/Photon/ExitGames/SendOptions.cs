// Stand-in for Photon's ExitGames.Client.Photon.SendOptions (kept as given; one process has no channel to deliver over).
namespace ExitGames.Client.Photon
{
    public struct SendOptions
    {
        public bool Reliability;
        public bool Encrypt;
    }
}

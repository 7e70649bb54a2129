// Stand-in for Photon PUN's PhotonMessageInfo (when a message was sent, on the stand-in clock).
namespace Photon.Pun
{
    public struct PhotonMessageInfo
    {
        private readonly int _timeInt;

        internal PhotonMessageInfo(int timestamp)
        {
            _timeInt = timestamp;
        }

        public int SentServerTimestamp
        {
            get { return _timeInt; }
        }

        public double SentServerTime
        {
            get { return ((uint)_timeInt) / 1000.0; }
        }
    }
}

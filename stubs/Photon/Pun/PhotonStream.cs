// Stand-in for Photon PUN's PhotonStream: a writing stream collects the values sent, a reading stream gives them back in order.
// The stand-in's serialization tick (PhotonNetwork) makes one of each.
using System.Collections.Generic;

namespace Photon.Pun
{
    public class PhotonStream
    {
        private List<object> _values = new List<object>();
        private int _readIndex;

        internal PhotonStream(bool write, List<object> values)
        {
            IsWriting = write;
            if (values != null)
            {
                _values = values;
            }
        }

        internal List<object> Values
        {
            get { return _values; }
        }

        public bool IsWriting { get; private set; }

        public void SendNext(object obj)
        {
            if (IsWriting)
            {
                _values.Add(obj);
            }
        }

        public object ReceiveNext()
        {
            if (IsWriting || _readIndex >= _values.Count)
            {
                return null;
            }
            return _values[_readIndex++];
        }
    }
}

// Stand-in for Photon's ExitGames.Client.Photon.PhotonPeer: keeps the custom types registered with it and passes every sent value
// through their serialize and deserialize methods, so a receiver gets a copy, as over the wire. Opens no socket.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public class PhotonPeer
    {
        private class CustomType
        {
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        private static readonly Dictionary<Type, CustomType> _customTypes = new Dictionary<Type, CustomType>();

        internal PhotonPeer()
        {
        }

        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            if (customType == null || serializeMethod == null || constructor == null || _customTypes.ContainsKey(customType))
            {
                return false;
            }
            foreach (CustomType registered in _customTypes.Values)
            {
                if (registered.Code == code)
                {
                    return false;
                }
            }
            _customTypes[customType] = new CustomType { Code = code, Serialize = serializeMethod, Deserialize = constructor };
            return true;
        }

        // Nothing is held back: everything is delivered by the stand-in's own queue, so there is never more to send.
        public bool SendOutgoingCommands()
        {
            return false;
        }

        // What the receiving side gets for a sent value: registered types go through their methods (as bytes),
        // tables and arrays are rebuilt around their transferred contents, anything else arrives as it is.
        internal static object Transfer(object value)
        {
            if (value == null)
            {
                return null;
            }

            Type type = value.GetType();
            for (Type t = type; t != null; t = t.BaseType)
            {
                CustomType custom;
                if (_customTypes.TryGetValue(t, out custom))
                {
                    byte[] bytes = custom.Serialize(value);
                    return custom.Deserialize(bytes == null ? null : (byte[])bytes.Clone());
                }
            }

            Hashtable table = value as Hashtable;
            if (table != null)
            {
                Hashtable copy = new Hashtable();
                foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)table)
                {
                    copy[Transfer(pair.Key)] = Transfer(pair.Value);
                }
                return copy;
            }

            Array array = value as Array;
            if (array != null)
            {
                if (array.Rank != 1 || type.GetElementType().IsPrimitive)
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Transfer(array.GetValue(i)), i);
                }
                return copy;
            }

            return value;
        }
    }
}

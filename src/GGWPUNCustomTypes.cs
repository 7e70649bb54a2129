/*
 * Registers custom Photon serializers so several game types can travel in events and RPCs. Plain
 * serializable classes are sent as UTF-8 JSON. Scene objects are sent as the int view ID of their
 * PhotonView and looked up again when received. Health proxies add a second int after the view ID,
 * and ulong values are sent as their eight raw bytes. Register has to run before any of these
 * types are sent or received.
 */
using System;
using System.Text;
using System.Collections.Generic;

using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;

public static class GGWPUNCustomTypes
{
    /// <summary>
    /// Each byte code tags one type on the wire, so every client has to register the same code for
    /// the same type, and no two types may share one code.
    /// </summary>
    public static void Register()
    {
        SerialiableClassSerializer<DamageDescription>.RegisterType(68);
        NetworkBehaviourSerializer<CoreEntity>.RegisterType(67);
        NetworkBehaviourSerializer<ZENMERENPlayer>.RegisterType(71);
        NetworkBehaviourSerializer<FXSurface>.RegisterType(70);
        HealthComponentProxySerializer.RegisterType(72);
        SerialiableClassSerializer<WeaponLoadout>.RegisterType(76);
        ulongSerializer.RegisterType(85);
    }

    public static class SerialiableClassSerializer<T>
    {
        public static void RegisterType(byte id)
        {
            PhotonPeer.RegisterType(typeof(T), id, ToByteArray, FromByteArray);
        }

        public static byte[] ToByteArray(object customType)
        {
            T serializableClass = (T) customType;
            // A null object is sent as a null array, and FromByteArray maps a null array back to
            // default(T).
            if (serializableClass == null)
            {
                return null;
            }

            // JsonUtility writes only the fields Unity can serialize, so the receiver builds a new
            // instance from those fields.
            string json = JsonUtility.ToJson(serializableClass);
            return Encoding.UTF8.GetBytes(json);
        }

        public static object FromByteArray(byte[] data)
        {
            if (data == null)
            {
                return default(T);
            }

            return JsonUtility.FromJson<T>(Encoding.UTF8.GetString(data));
        }
    }

    public static class NetworkBehaviourSerializer<T> where T : MonoBehaviour
    {
        public static void RegisterType(byte id)
        {
            PhotonPeer.RegisterType(typeof(T), id, Serialize, Deserialize);
        }

        public static byte[] Serialize(object customType)
        {
            T behaviour = (T) customType;
            // Unity's bool test is false for both null and destroyed objects, so these, and
            // objects without a PhotonView, go out as view ID -1.
            if (behaviour)
            {
               var view = behaviour.GetComponent<PhotonView>();
               if (view)
               {
                   // BitConverter uses the machine's byte order and gives four bytes, which
                   // Deserialize reads back at offset 0.
                   return BitConverter.GetBytes(view.ViewID);
               }
            }
            return BitConverter.GetBytes(-1);
        }

        public static object Deserialize(byte[] data)
        {
            if (data == null || data.Length < sizeof(int))
                return null;
            int viewId = BitConverter.ToInt32(data, 0);
            if (viewId == -1)
                return null;
            // An ID with no matching view on this client, or a view with no T component, gives
            // null.
            PhotonView view = PhotonView.Find(viewId);
            if (view)
            {
                return view.GetComponent<T>();
            }
            return null;
        }
    }

    public static class HealthComponentProxySerializer
    {
        public static void RegisterType(byte id)
        {
            PhotonPeer.RegisterType(typeof(HealthComponentProxy), id, Serialize, Deserialize);
        }

        public static byte[] Serialize(object proxyObject)
        {
            var healthProxy = (HealthComponentProxy) proxyObject;
            if (healthProxy)
            {
                var view = healthProxy.HealthComponent.photonView;
                if (view)
                {
                    // The payload is the health component's view ID followed by ProxyId, so view
                    // 1001 and proxy 3 are read back at offsets 0 and 4.
                    var bytes = new List<byte>();
                    bytes.AddRange(BitConverter.GetBytes(view.ViewID));
                    bytes.AddRange(BitConverter.GetBytes(healthProxy.ProxyId));
                    return bytes.ToArray();
                }
            }
            return BitConverter.GetBytes(-1);
        }

        public static object Deserialize(byte[] data)
        {
            if (data == null || data.Length < sizeof(int))
                return null;
            int viewId = BitConverter.ToInt32(data, 0);
            if (viewId == -1)
                return null;
            // The -1 marker is only four bytes long, so the length check for the proxy ID comes
            // after the marker test.
            if (data.Length < sizeof(int) * 2)
                return null;

            PhotonView view = PhotonView.Find(viewId);
            if (view)
            {
                int proxyId = BitConverter.ToInt32(data, 4);
                var healthComponent = view.GetComponent<HealthComponent>();
                if (!healthComponent)
                    return null;
                // A proxy ID that this health component does not know gives null.
                var healthProxy = healthComponent.GetHealthProxyById(proxyId);
                if (healthProxy)
                {
                    return healthProxy;
                }
            }
            return null;
        }
    }

    public static class ulongSerializer
    {
        public static void RegisterType(byte id)
        {
            PhotonPeer.RegisterType(typeof(ulong), id, Serialize, Deserialize);
        }

        public static byte[] Serialize(object proxyObject)
        {
            // Unboxing works only if the boxed value is exactly a ulong, and the result is its
            // eight bytes.
            return BitConverter.GetBytes((ulong) proxyObject);
        }

        public static object Deserialize(byte[] data)
        {
           // Input that is null or shorter than eight bytes gives null instead of a ulong.
           if (data == null || data.Length < sizeof(ulong))
               return null;
           return BitConverter.ToUInt64(data, 0);
        }
    }
}

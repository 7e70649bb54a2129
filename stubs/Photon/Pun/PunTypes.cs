// Stand-in for Photon PUN's small types: the [PunRPC] attribute, RPC targets, PUN's own event codes and the interfaces the game implements.
using System;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All,
        Others,
        AllBuffered
    }

    public static class PunEvent
    {
        public const byte RPC = 200;
        internal const byte CloseConnection = 203;
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }
}

// Stand-in for Photon PUN's PhotonView: identifies a networked object by view ID, knows its owner and instantiation data,
// and calls [PunRPC] methods by name on its GameObject's components when an RPC reaches the local player.
// Stand-in addition: a copy that another client of the room holds (PhotonNetworkStandIn.InstantiateOnRemoteClient)
// is that client's; it reads what the owner's ObservedComponents write each serialization tick and runs the RPCs
// that reach that client.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<Type, List<MethodInfo>> _rpcMethods = new Dictionary<Type, List<MethodInfo>>();

        private int _viewId;
        private int _ownerActorNr;

        // The addressable GUID of the prefab this object was made from.
        public string AssetReferenceGuid;

        public bool isRuntimeInstantiated;

        // The components whose OnPhotonSerializeView the view calls, as the prefab lists them.
        public List<Component> ObservedComponents;

        // The other client holding this copy; null: this client.
        internal Player Holder;

        public int ViewID
        {
            get { return _viewId; }
            set
            {
                if (_viewId != 0)
                {
                    PhotonNetwork.UnregisterView(this, _viewId);
                }
                _viewId = value;
                if (_viewId != 0)
                {
                    PhotonNetwork.RegisterView(this);
                }
            }
        }

        public object[] InstantiationData { get; private set; }

        public int InstantiationId { get; private set; }

        public int Prefix { get; private set; }

        public int CreatorActorNr
        {
            get { return _viewId / PhotonNetwork.MaxViewIds; }
        }

        public bool IsSceneView
        {
            get { return CreatorActorNr == 0; }
        }

        public Player Owner
        {
            get { return PhotonNetwork.CurrentRoom == null ? null : PhotonNetwork.CurrentRoom.GetPlayer(_ownerActorNr); }
        }

        // The owner, or for an object of the room (no owner) the master client; outside a room, this client.
        public int ControllerActorNr
        {
            get
            {
                if (_ownerActorNr != 0)
                {
                    return _ownerActorNr;
                }
                return PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.MasterClientId : PhotonNetwork.LocalPlayer.ActorNumber;
            }
        }

        public bool IsMine
        {
            get { return ControllerActorNr == (Holder != null ? Holder : PhotonNetwork.LocalPlayer).ActorNumber; }
        }

        public static PhotonView Find(int viewID)
        {
            PhotonView view = PhotonNetwork.GetView(viewID);
            return view != null ? view : null;
        }

        // All and AllBuffered run here at once; every target reaches the copies other clients hold, on a later dispatch.
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSendRpc(methodName))
            {
                return;
            }
            if (target == RpcTarget.All || target == RpcTarget.AllBuffered)
            {
                ExecuteRpc(methodName, (object[])PhotonPeer.Transfer(parameters), PhotonNetwork.ServerTimestamp);
            }
            PhotonNetwork.SendToCopies(this, null, methodName, parameters);
        }

        // Runs here at once when the target is the local player; the copies the target player holds get it on a later dispatch.
        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!CanSendRpc(methodName))
            {
                return;
            }
            if (targetPlayer == null)
            {
                Debug.LogError("RPC \"" + methodName + "\" failed: the target player is null.");
                return;
            }
            if (targetPlayer.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
            {
                ExecuteRpc(methodName, (object[])PhotonPeer.Transfer(parameters), PhotonNetwork.ServerTimestamp);
            }
            PhotonNetwork.SendToCopies(this, targetPlayer, methodName, parameters);
        }

        private bool CanSendRpc(string methodName)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return false;
            }
            return true;
        }

        internal void SetUpInstance(int viewId, int ownerActorNr, int instantiationId, object[] data, string prefabName)
        {
            ViewID = viewId;
            _ownerActorNr = ownerActorNr;
            InstantiationId = instantiationId;
            InstantiationData = data;
            isRuntimeInstantiated = true;
            if (string.IsNullOrEmpty(AssetReferenceGuid))
            {
                AssetReferenceGuid = prefabName;
            }
        }

        // A copy of this view as the other client holds it: not registered here (the ID stays this client's view's).
        internal void SetUpCopy(PhotonView original, Player holder)
        {
            Holder = holder;
            _viewId = original._viewId;
            _ownerActorNr = original._ownerActorNr;
            InstantiationId = original.InstantiationId;
            InstantiationData = original.InstantiationData;
            isRuntimeInstantiated = true;
        }

        // One stream for all observed components, written or read in their order.
        internal void Serialize(PhotonStream stream, PhotonMessageInfo info)
        {
            if (ObservedComponents == null)
            {
                return;
            }
            foreach (Component component in ObservedComponents)
            {
                IPunObservable observable = component as IPunObservable;
                if (observable != null && component != null)
                {
                    observable.OnPhotonSerializeView(stream, info);
                }
            }
        }

        // Calls the [PunRPC] method of that name on each component of this GameObject whose parameters fit the arguments,
        // adding a PhotonMessageInfo where the method takes one last.
        internal void ExecuteRpc(string methodName, object[] arguments, int timestamp)
        {
            object[] args = arguments ?? new object[0];
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour == null)
                {
                    continue;
                }
                foreach (MethodInfo method in GetRpcMethods(behaviour.GetType()))
                {
                    if (method.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    object[] callArgs = null;
                    if (parameters.Length == args.Length && Fits(parameters, args))
                    {
                        callArgs = args;
                    }
                    else if (parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(PhotonMessageInfo) && Fits(parameters, args))
                    {
                        callArgs = new object[args.Length + 1];
                        args.CopyTo(callArgs, 0);
                        callArgs[args.Length] = new PhotonMessageInfo(timestamp);
                    }
                    if (callArgs == null)
                    {
                        continue;
                    }

                    found = true;
                    try
                    {
                        method.Invoke(behaviour, callArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    break;
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView with ID " + _viewId + " has no [PunRPC] method \"" + methodName + "\" that takes " + args.Length + " argument(s) of these types.");
            }
        }

        private static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (args[i] == null ? (type.IsValueType && Nullable.GetUnderlyingType(type) == null) : !type.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        // The [PunRPC] methods of a type and its base types, an overridden method once.
        private static List<MethodInfo> GetRpcMethods(Type type)
        {
            List<MethodInfo> methods;
            if (_rpcMethods.TryGetValue(type, out methods))
            {
                return methods;
            }

            methods = new List<MethodInfo>();
            HashSet<MethodInfo> seen = new HashSet<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(PunRPC), true) && seen.Add(method.GetBaseDefinition()))
                    {
                        methods.Add(method);
                    }
                }
            }
            _rpcMethods[type] = methods;
            return methods;
        }

        private void OnDestroy()
        {
            if (_viewId != 0)
            {
                PhotonNetwork.UnregisterView(this, _viewId);
            }
        }
    }
}

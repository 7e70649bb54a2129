/*
 * Spawns networked objects from prefab references by looking up each prefab's registered key in
 * GGWPUNPrefabReferenceManager and passing it to PhotonNetwork.Instantiate or
 * InstantiateSceneObject, and sends events to the other clients. RebuildExcludedViewIDs gathers
 * the view IDs of PhotonViews placed in loaded scenes, and the scene-object variants send that set
 * with each request, so they see the views present at the last rebuild.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GGWPUNUtility
{
    /// <summary>
    /// View IDs of PhotonViews not instantiated at runtime; empty until RebuildExcludedViewIDs
    /// first runs.
    /// </summary>
    private static HashSet<int> _currentExcludedViewIds = new HashSet<int>();
    /// <summary>
    /// Clears and refills the set, so views gone since the last call drop out; FindObjectsOfType
    /// skips inactive objects, so their views are not collected.
    /// </summary>
    public static void RebuildExcludedViewIDs()
    {
        _currentExcludedViewIds.Clear();
        foreach(PhotonView photonView in UnityEngine.Object.FindObjectsOfType<PhotonView>())
        {
            if(!photonView.isRuntimeInstantiated)
            {
                _currentExcludedViewIds.Add(photonView.ViewID);
            }
        }
    }

    /// <summary>
    /// Returns null with a warning when the reference is null or its prefab has no registered key
    /// (an empty string); otherwise spawns by key and returns the T component of the new object.
    /// </summary>
    public static T PUNInstantiate<T>(T objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) where T : Component
    {
        if (objectReference == null)
        {
            Debug.LogWarning("We tried to instantiate a null object");
            return null;
        }

        string goPath = GGWPUNPrefabReferenceManager.GetGUIDForObject(objectReference.gameObject);
        if(goPath != "")
        {
           return PhotonNetwork.Instantiate(goPath, position, rotation, group, data).GetComponent<T>();
        }

        Debug.LogWarning("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    /// <summary>
    /// Gross hack because the actual function on PhotonNetwork doesn't actually work. It references and exports a private variable that works around that issue.
    /// </summary>
    public static T PUNInstantiateSceneObject<T>(T objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) where T : Component
    {
        if (objectReference == null)
        {
            Debug.LogWarning("We tried to instantiate a null object");
            return null;
        }
        string goPath = GGWPUNPrefabReferenceManager.GetGUIDForObject(objectReference.gameObject);
        if (goPath != "")
        {
            // Same checks as PUNInstantiate, but the object is created as a scene object and the
            // current excluded view ID set goes with the request.
            return PhotonNetwork.InstantiateSceneObject(goPath, position, rotation, group, data, _currentExcludedViewIds ).GetComponent<T>();
        }

        Debug.LogWarning("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    /// <summary>
    /// Spawns at the world origin with identity rotation, using the same key lookup.
    /// </summary>
    public static T PUNInstantiate<T>(T objectReference, byte group = 0, object[] data = null) where T : Component
    {
        return PUNInstantiate<T>(objectReference, Vector3.zero, Quaternion.identity, group, data);
    }

    /// <summary>
    /// Gross hack because the actual function on PhotonNetwork doesn't actually work. It references and exports a private variable that works around that issue.
    /// </summary>
    public static T PUNInstantiateSceneObject<T>(T objectReference, byte group = 0, object[] data = null) where T : Component
    {
        return PUNInstantiateSceneObject<T>(objectReference, Vector3.zero, Quaternion.identity, group, data);
    }

    /// <summary>
    /// GameObject form of the same lookup; returns the spawned GameObject itself rather than a
    /// component.
    /// </summary>
    public static GameObject PUNInstantiate(GameObject objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
    {
        if (objectReference == null)
        {
            Debug.LogWarning("We tried to instantiate a null object");
            return null;
        }

        string goPath = GGWPUNPrefabReferenceManager.GetGUIDForObject(objectReference);
        if (goPath != "")
        {
            return PhotonNetwork.Instantiate(goPath, position, rotation, group, data);
        }

        Debug.LogWarning("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    /// <summary>
    /// GameObject form of the scene-object spawn, with the same null and empty-key checks and the
    /// excluded view ID set.
    /// </summary>
    public static GameObject PUNInstantiateSceneObject(GameObject objectReference, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
    {
        if (objectReference == null)
        {
            Debug.LogWarning("We tried to instantiate a null object");
            return null;
        }

        string goPath = GGWPUNPrefabReferenceManager.GetGUIDForObject(objectReference);
        if (goPath != "")
        {
            return PhotonNetwork.InstantiateSceneObject(goPath, position, rotation, group, data, _currentExcludedViewIds);
        }

        Debug.LogWarning("We tried to spawn an object that has no path registered in the prefabs, make sure to reregister all objects before running the game");
        return null;
    }

    public static GameObject PUNInstantiate(GameObject objectReference, byte group = 0, object[] data = null)
    {
        return PUNInstantiate(objectReference, Vector3.zero, Quaternion.identity, group, data);
    }

    /// <summary>
    /// Skips the registry: prefabPath goes straight to PhotonNetwork.Instantiate, spawned at the
    /// origin.
    /// </summary>
    public static GameObject PUNInstantiate(string prefabPath, byte group = 0, object[] data = null)
    {
        return PhotonNetwork.Instantiate(prefabPath, Vector3.zero, Quaternion.identity, group, data);
    }

    /// <summary>
    /// Sends reliably to every other client in the room; the sending client does not receive its
    /// own event, so any local handling has to happen separately.
    /// </summary>
    public static void RaiseEvent(byte eventCode, object[] data = null)
    {
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
        SendOptions sendOptions = new SendOptions { Reliability = true };
        PhotonNetwork.RaiseEvent(eventCode, data, raiseEventOptions, sendOptions);
    }
}

/*
 * Photon prefab pool that treats prefab identifiers as Addressables GUIDs and caches one loaded
 * AssetReferenceGameObject per GUID, so repeated spawns reuse the loaded asset. Instantiate and
 * GetAssetReference block until loading ends. PrepareAssetReference and InstantiateAsync are
 * coroutines that report through a callback, passing null on failure. Cached references are
 * released when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class AssetReferencePool : MonoBehaviour, IPunPrefabPool
{
    /// <summary>
    /// Only references whose load produced an asset are added, so a failed GUID is loaded again on
    /// its next request.
    /// </summary>
    protected Dictionary<string, AssetReferenceGameObject> guidToAssetReference =
        new Dictionary<string, AssetReferenceGameObject>();

    protected virtual void OnDestroy()
    {
        foreach (var pair in guidToAssetReference) pair.Value.ReleaseAsset();
    }

    public virtual void Destroy(GameObject gameObject)
    {
        UnityEngine.Object.Destroy(gameObject);
    }

    // Synchronous version
    public virtual GameObject Instantiate(string prefabGUID, Vector3 position, Quaternion rotation)
    {
        var assetRef = GetAssetReference(prefabGUID);
        var original = assetRef?.Asset as GameObject;
        // A missing reference or an asset that is not a GameObject yields null.
        if (!original) return null;

        // Temporarily deactivate the prefab so the instance starts inactive
        var wasActive = original.activeSelf;
        // The prefab is restored right after cloning, so only the clone stays inactive and its
        // Awake and OnEnable wait until the caller activates it.
        if (wasActive) original.SetActive(false);

        var instance = Instantiate(original);
        if (wasActive) original.SetActive(true);

        instance.transform.SetPositionAndRotation(position, rotation);
        return instance;
    }

    // Return the reference itself for a GUID
    public virtual AssetReferenceGameObject GetAssetReference(string prefabGUID)
    {
        // Check cache first
        if (guidToAssetReference.ContainsKey(prefabGUID)) return guidToAssetReference[prefabGUID];

        // Create new reference
        var assetRef = new AssetReferenceGameObject(prefabGUID);
        // WaitForCompletion blocks the main thread until the Addressables load ends.
        assetRef.LoadAssetAsync().WaitForCompletion(); // Synchronous load

        // A failed load returns null without caching.
        if (!assetRef.Asset) return null;

        guidToAssetReference.Add(prefabGUID, assetRef);
        return guidToAssetReference[prefabGUID];
    }

    // Asynchronous version for loading the reference
    public virtual System.Collections.IEnumerator PrepareAssetReference(string prefabGUID,
        UnityAction<AssetReferenceGameObject> clbk)
    {
        if (string.IsNullOrEmpty(prefabGUID))
        {
            clbk.Invoke(null);
            yield break;
        }

        if (guidToAssetReference.ContainsKey(prefabGUID))
        {
            clbk.Invoke(guidToAssetReference[prefabGUID]);
            yield break;
        }

        var assetRef = new AssetReferenceGameObject(prefabGUID);
        // Yielding the handle suspends the coroutine until the load finishes, so callers must run
        // this through StartCoroutine or yield on it.
        yield return assetRef.LoadAssetAsync();

        if (!assetRef.Asset)
        {
            clbk.Invoke(null);
            yield break;
        }

        // Two overlapping calls for the same new GUID may both finish loading; the later one drops
        // its own reference and uses the cached one.
        if (guidToAssetReference.ContainsKey(prefabGUID))
        {
            assetRef.ReleaseAsset();
            clbk.Invoke(guidToAssetReference[prefabGUID]);
            yield break;
        }

        guidToAssetReference.Add(prefabGUID, assetRef);
        clbk.Invoke(assetRef);
    }

    // Asynchronous instantiation
    public virtual System.Collections.IEnumerator InstantiateAsync(string prefabGUID, Vector3 position,
        Quaternion rotation, UnityAction<GameObject> clbk)
    {
        // Yielding the nested enumerator runs PrepareAssetReference to completion inside this
        // coroutine.
        yield return PrepareAssetReference(prefabGUID, assetRef =>
        {
            if (assetRef != null && assetRef.IsValid())
            {
                // Unlike the synchronous version, the clone comes straight from the prefab, so it
                // starts active if the prefab is active.
                var instance = Instantiate(assetRef.Asset) as GameObject;
                instance.transform.SetPositionAndRotation(position, rotation);
                clbk.Invoke(instance);
            }
            else
            {
                clbk.Invoke(null);
            }
        });
    }
}

/*
 * Pool of instances of one Addressable prefab, tracked by their CoreEntity. CreateObject fills the
 * available queue ahead of time. AcquireObject hands out a queued instance or spawns a new one,
 * always returning it inactive for the caller to activate. ReleaseObject resets an instance and
 * queues it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Represents a Pool holding multiple instances of an Addressable prefabAsset
public class PrefabPool
{
    public AssetReferenceGameObject AssetRef;

    private Queue<CoreEntity> _availableObjects = new Queue<CoreEntity>();
    private List<CoreEntity> _unavailableObjects = new List<CoreEntity>();

    // Don't use this if we're doing a bursty instantiate
    public void CreateObject()
    {
        var coreEntity = AddAssetToPool(false);
        // An unloaded AssetRef yields null, and so does a prefab without a CoreEntity; in both
        // cases nothing is queued.
        if (coreEntity != null) _availableObjects.Enqueue(coreEntity);
    }

    public GameObject AcquireObject()
    {
        CoreEntity coreEntity;
        if (_availableObjects.Count > 0)
        {
            coreEntity = _availableObjects.Dequeue();
            coreEntity.WasEverAcquired = true;
            _unavailableObjects.Add(coreEntity);

            if (coreEntity.gameObject.activeSelf) coreEntity.gameObject.SetActive(false);
        }
        else
        {
            // An empty queue spawns one extra instance on demand, passing laterAddition as true to
            // PrepareForPoolUsage.
            coreEntity = AddAssetToPool(true);
            if (coreEntity != null)
            {
                coreEntity.gameObject.SetActive(false);
                _unavailableObjects.Add(coreEntity);
            }
        }

        return coreEntity.gameObject;
    }

    public void ReleaseObject(CoreEntity coreEntity)
    {
        _unavailableObjects.Remove(coreEntity);

        coreEntity.ResetForReuse();

        coreEntity.gameObject.SetActive(false);
        _availableObjects.Enqueue(coreEntity);
    }

    private CoreEntity AddAssetToPool(bool laterAddition)
    {
        if (AssetRef == null || AssetRef.Asset == null)
        {
            return null;
        }

        // The prefab asset is briefly activated so the clone starts active, then set back to its
        // previous state.
        bool wasActive = (AssetRef.Asset as GameObject).activeSelf;
        if (!wasActive)
            (AssetRef.Asset as GameObject).SetActive(true);

        // Spawn an additional instance
        var go = UnityEngine.Object.Instantiate(AssetRef.Asset) as GameObject;
        var coreEntity = go.GetComponent<CoreEntity>();
        if (coreEntity)
        {
            coreEntity.PrepareForPoolUsage(laterAddition);
        }

        if (!wasActive)
            (AssetRef.Asset as GameObject).SetActive(false);

        return coreEntity;
    }

    public void DisableAll()
    {
        // Only queued instances are touched; acquired ones keep their current state.
        foreach (var coreEntity in _availableObjects)
        {
            if (coreEntity)
                coreEntity.gameObject.SetActive(false);
        }
    }
}

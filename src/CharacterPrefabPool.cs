using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

// Keeps a dict of pools each holding a number of enemies inactive until they are needed
[Serializable]
public class CoreEntityFrequencyDictionary : SerializableDictionary<CoreEntity, int>
{
}

/// <summary>
/// Serves Photon instantiation from pre-built per-prefab pools and falls back to the plain
/// Addressables pool for unpooled GUIDs.
/// </summary>
public class CharacterPrefabPool : AssetReferencePool, IPunPrefabPool
{
    [SerializeField] private CoreEntityFrequencyDictionary _expectedCharacterFrequency =
        new CoreEntityFrequencyDictionary();

    private Dictionary<string, PrefabPool> _prefabPools = new Dictionary<string, PrefabPool>();

    private Dictionary<string, string>
        _identifierToPrefabPath = new Dictionary<string, string>(); // Only used for DelayInstantiated Pools

    public bool Verbose;
    public float PregenerationProgress { get; set; }

    protected void Start()
    {
        PhotonNetwork.PrefabPool = this;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Photon keeps a prefab pool after this object is gone, so a plain loader replaces it
        // instead of leaving a destroyed one in place.
        PhotonNetwork.PrefabPool = new AssetReferencePool();
    }

    /// <summary>
    /// Spreads pool creation over frames, at most 8 instances per batch, and updates
    /// PregenerationProgress. For example, 3 entries give progress of 0.33, 0.67, then 1.
    /// </summary>
    public IEnumerator PregeneratePool()
    {
        var poolCount = _expectedCharacterFrequency.Count;
        var poolProgress = 0f;
        var maxGeneratedPerFrame = 8;

        foreach (var characterFrequency in _expectedCharacterFrequency)
        {
            var countGeneratedThisFrame = 0;
            var prefabId = GGWPUNPrefabReferenceManager.GetGUIDForObject(characterFrequency.Key.gameObject);

            // Load the prefab's asset reference synchronously
            AssetReferenceGameObject poolAsset = null;
            poolAsset = GetAssetReference(prefabId);

            if (poolAsset == null)
            {
                Debug.LogError("We failed to prepare an asset reference");
                continue;
            }

            // Edge condition where the key exists and someone has estabished multiple references
            if (_prefabPools.ContainsKey(prefabId))
            {
                int iter = 0;
                while (_prefabPools.ContainsKey(prefabId))
                    prefabId = "InvalidGuid" + (iter++).ToString(); // Fake GUID to place inside the map
            }

            // Add a new Pool
            _prefabPools.Add(prefabId, new PrefabPool());

            // See if this prefab is Delay instantiable, if it is, we want to save the identifer in a seperate map, that is looked up and used when the engine instantiates
            var coreEntityPrefab = characterFrequency.Key;
            if (coreEntityPrefab)
                if (!string.IsNullOrEmpty(coreEntityPrefab.ObjectPoolIdentifier))
                {
                    while (_identifierToPrefabPath.ContainsKey(coreEntityPrefab.ObjectPoolIdentifier))
                    {
                        Debug.LogWarning("Found illegal object pool identifier (already present)! Identifier: " +
                                         coreEntityPrefab.ObjectPoolIdentifier);
                        // The identifier is changed on the prefab itself, so the renamed value is
                        // what later instances carry and what Destroy looks up.
                        coreEntityPrefab.ObjectPoolIdentifier += "(1)";
                    }

                    _identifierToPrefabPath.Add(coreEntityPrefab.ObjectPoolIdentifier, prefabId);
                }

            // Instantiate the actual pool
            var pool = _prefabPools[prefabId];
            pool.AssetRef = poolAsset;

            // Set delay instantiate to true for prepooling
            var coreEntityProperty = (poolAsset.Asset as GameObject)?.GetComponent<CoreEntity>();
            // Instances made while this flag is set are counted as pooled. It is set on the loaded
            // prefab asset and must be cleared after the loop so normal spawns are not affected. A
            // prefab without CoreEntity fails here.
            coreEntityProperty.DelayInstantiation = true;

            for (var i = 0; i < characterFrequency.Value; i++)
            {
                pool.CreateObject();

                // If we've performed a max alloc during a frame, defer loading to next frame to avoid hitching
                if (++countGeneratedThisFrame >= maxGeneratedPerFrame)
                {
                    // After each batch of 8 the coroutine waits 8 frames, so 20 instances take two
                    // such pauses before the last 4.
                    for (var j = 0; j < maxGeneratedPerFrame; j++)
                        yield return null;

                    countGeneratedThisFrame = 0;
                }
            }

            // Return delay instantiate false for the enemy we pooled
            coreEntityProperty.DelayInstantiation = false;

            PregenerationProgress = ++poolProgress / poolCount;
            yield return null;
            
            // Instances are disabled one frame after creation, which gives their startup code a
            // frame to run first.
            pool.DisableAll();
        }

        PregenerationProgress = 1f;
    }

    public override GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
    {
        GameObject go;
        if (_prefabPools.TryGetValue(prefabId, out var pool))
        {
            go = pool.AcquireObject().gameObject;
            go.transform.SetPositionAndRotation(position, rotation);
        }
        else
        {
            go = base.Instantiate(prefabId, position, rotation);
        }

        return go;
    }

    public override void Destroy(GameObject toDestroy)
    {
        var shouldPool = toDestroy.GetComponent<CoreEntity>();
        // Only entities marked DelayInstantiation whose identifier maps to a live pool are
        // recycled. Everything else is destroyed normally.
        if (shouldPool && shouldPool.DelayInstantiation && !string.IsNullOrEmpty(shouldPool.ObjectPoolIdentifier) &&
            _identifierToPrefabPath.ContainsKey(shouldPool.ObjectPoolIdentifier))
            if (_prefabPools.TryGetValue(_identifierToPrefabPath[shouldPool.ObjectPoolIdentifier], out var pool))
            {
                pool.ReleaseObject(shouldPool);
                return;
            }

        base.Destroy(toDestroy);
    }
}

using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Photon.Pun;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

/// <summary>
/// This is a ScriptableObject singleton used to maintain a mapping from networked prefabs
/// to their addressable asset references, and from asset GUIDs to those references.
/// </summary>

[CreateAssetMenu(fileName = "PUNPrefabReferences", menuName = "Custom/PUNPrefabReferences asset")]
public class GGWPUNPrefabReferenceManager : ScriptableObject
{
    /// <summary>
    /// Loaded lazily from Resources by Initialize; stays null if the asset is missing.
    /// </summary>
    private static GGWPUNPrefabReferenceManager _instance;

    /// <summary>
    /// Load the scriptableObject. This can only load from Resources folder. 
    /// </summary>
    /// <returns></returns>
    
    public static GGWPUNPrefabReferenceManager Initialize()
    {
        if (_instance == null)
        {
            _instance = Resources.Load<GGWPUNPrefabReferenceManager>("PUNPrefabReferences");
        }
        return _instance;
    }

    /// <summary>
    /// Reads the GUID from the object's PhotonView; an empty string when the object is missing or
    /// has no PhotonView, which callers treat as not registered.
    /// </summary>
    public static string GetGUIDForObject(GameObject objectReference)
    {
        if (objectReference && objectReference.GetComponent<PhotonView>())
        {
            return objectReference.GetComponent<PhotonView>().AssetReferenceGuid;
        }
        return "";
    }

    /// <summary>
    /// Returns an empty string rather than null when the object is unknown or null.
    /// </summary>
    private string GetGUIDForObject_internal(GameObject objectReference)
    {
        if(dicPathObjectPUNReferences.Count <= 0)
        {
            RecompileDictionary();
        }

        // Reference Error GUID can be passed without this and return empty strings
        if (objectReference != null && dicPathObjectPUNReferences.ContainsKey(objectReference))
        {
            return dicPathObjectPUNReferences[objectReference].AssetGUID;
        }
        
        return "";
    }

    /// <summary>
    /// Assumes object is loaded, With new streaming assets just generate the Reference with this, it should load when it needs to.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public static AssetReferenceGameObject GetAssetReferenceForGUID(string guid)
    {
        if (string.IsNullOrEmpty(guid) )
        {
            return null;
        }
        return new AssetReferenceGameObject(guid);
    }

    public AssetReferenceGameObject GetAssetReferenceForGUID_Internal(string guid)
    {
        // Lazy rebuild only when empty, so a partially filled dictionary is not refreshed.
        if (dicGUIDToAssetRefence.Count <= 0)
        {
            RecompileDictionary();
        }

        // Reference Error Sometimes guid can be passed without steam and return empty strings
        if (!string.IsNullOrEmpty(guid) && dicGUIDToAssetRefence.ContainsKey(guid))
        {
            return dicGUIDToAssetRefence[guid];
        }
        return null;
    }

    void RecompileDictionary()
    {
    }

    public static IEnumerator RecompileDictionaryAsync()
    {
        // Skips silently when the asset could not be loaded from Resources.
        if (Initialize())
        {
            yield return _instance.RecompileDictionaryAsync_Internal();
        }
    }

    public IEnumerator RecompileDictionaryAsync_Internal()
    {
        // Both maps are rebuilt from scratch so stale entries from earlier loads cannot remain.
        dicPathObjectPUNReferences.Clear();
        dicGUIDToAssetRefence.Clear();

        foreach (AssetReferenceGameObject reference in listPathObjectPUNReferences)
        {
            var asyncOp = reference.LoadAssetAsync<GameObject>();

            yield return asyncOp;
            // Failed loads are left out of both maps, so lookups for them return empty or null.
            if(asyncOp.Status == AsyncOperationStatus.Succeeded)
            {
                // Keys are the loaded prefab instances; these keys are no longer backed by loaded
                // assets once released below.
                dicPathObjectPUNReferences[asyncOp.Result] = reference;
                // A duplicate GUID in the list overwrites the earlier entry.
                dicGUIDToAssetRefence[reference.AssetGUID] = reference;
            }
        }
        //THIS used unloads asset and drastically reduces the runtime RAM used. But the we need to load each entry on every instantiate. Speed vs memory.
        foreach (AssetReferenceGameObject reference in listPathObjectPUNReferences)
        {
            reference.ReleaseAsset();
        }
    }


    public Dictionary<GameObject, AssetReferenceGameObject> dicPathObjectPUNReferences = new Dictionary<GameObject, AssetReferenceGameObject>();
    public Dictionary<string, AssetReferenceGameObject> dicGUIDToAssetRefence = new Dictionary<string, AssetReferenceGameObject>();
    [System.Serializable]
    public struct PUNPrefabReference
    {        
        public string resourcePath;
        public string objectName;
        public AssetReferenceGameObject prefab; 
    }

    [SerializeField]
    public List<AssetReferenceGameObject> listPathObjectPUNReferences = new List<AssetReferenceGameObject>();


}

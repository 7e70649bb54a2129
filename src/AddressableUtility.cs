/*
 * Helpers over Addressables: one checks whether any registered resource locator can resolve a key
 * as type T, the other ensures an asset reference is loaded and returns a new instance of its
 * asset.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AddressableUtility
{
    public static bool CheckIfAssetReferenceIsAdressable<T>(object key)
    {
        if (key == null)
            return false;


        foreach (var locator in Addressables.ResourceLocators)
        {
            if (locator.Locate(key, typeof(T), out _))
                return true;
        }
        return false;
    }

    public static T InstantiateForceLoad<T>(AssetReferenceT<T> assetref) where T : UnityEngine.Object
    {
        if (assetref == null) return default;

        // Blocks until loading finishes so the asset can be cloned within this same call.
        if (!assetref.Asset)
            assetref.LoadAssetAsync<T>().WaitForCompletion();

        if (assetref.Asset == null) return default;

        return UnityEngine.Object.Instantiate(assetref.Asset as T);
    }
}

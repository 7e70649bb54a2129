// Stand-in for the Addressables library's Addressables entry point (plain: one locator, which
// knows the keys registered through AddressablesStandIn).
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Passes each load to AddressablesStandIn, so a key that nothing registered loads as a blank
    /// placeholder, whereas the Addressables library fails the load with an invalid key error.
    /// </summary>
    public static class Addressables
    {
        private static readonly IResourceLocator[] s_Locators = { new RegisteredLocator() };

        public static IEnumerable<IResourceLocator> ResourceLocators => s_Locators;

        // The key may be an AssetReference, which stands for its runtime key.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (key is AssetReference reference)
            {
                key = reference.RuntimeKey;
            }
            return new AsyncOperationHandle<TObject>(new LoadOperation<TObject>(() => (TObject)(object)AddressablesStandIn.Load(key, typeof(TObject))));
        }

        private sealed class RegisteredLocator : IResourceLocator
        {
            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                if (AddressablesStandIn.IsRegistered(key, type ?? typeof(Object)))
                {
                    locations = new IResourceLocation[] { new RegisteredLocation() };
                    return true;
                }
                locations = null;
                return false;
            }
        }

        private sealed class RegisteredLocation : IResourceLocation
        {
        }
    }
}

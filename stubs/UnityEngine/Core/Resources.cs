// Stand-in for the Unity engine's Resources: there are no resource folders here, so a path loads nothing
// (null, as the engine answers for a path it does not hold) unless the start program or a test registered an
// asset for it through ResourcesStandIn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return ResourcesStandIn.Find(path, typeof(T)) as T;
        }
    }

    // Stand-in only (not an engine type): lets the start program and tests give an asset to Resources.Load for a path.
    // EngineLoop.Reset() clears the registrations.
    public static class ResourcesStandIn
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        public static void Clear()
        {
            assets.Clear();
        }

        internal static Object Find(string path, Type type)
        {
            Object asset;
            return path != null && assets.TryGetValue(path, out asset) && asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }
    }
}

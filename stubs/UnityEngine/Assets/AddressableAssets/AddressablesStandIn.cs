// The stand-in's own API (not the Addressables library's): the start program or a test registers
// here the asset (or scene name) that a key loads. A key that nothing registered loads as a blank
// placeholder of the asked type; an empty key fails.
using System;
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets
{
    public static class AddressablesStandIn
    {
        private static readonly Dictionary<object, Object> s_Assets = new Dictionary<object, Object>();
        private static readonly Dictionary<object, string> s_Scenes = new Dictionary<object, string>();
        private static readonly Dictionary<(object, Type), Object> s_Placeholders = new Dictionary<(object, Type), Object>();

        // EngineLoop.Reset (for tests) destroys every asset, so what was registered goes with them.
        static AddressablesStandIn()
        {
            EngineLoop.ResetDone += Clear;
        }

        // Loading key (an AssetReference's AssetGUID) gives asset.
        public static void Register(object key, Object asset)
        {
            s_Assets[key] = asset;
        }

        // Loading key as a scene makes a scene named sceneName the active one.
        public static void RegisterScene(object key, string sceneName)
        {
            s_Scenes[key] = sceneName;
        }

        // Forgets every registration and placeholder.
        public static void Clear()
        {
            s_Assets.Clear();
            s_Scenes.Clear();
            s_Placeholders.Clear();
        }

        internal static bool IsValidKey(object key)
        {
            return key != null && !(key is string text && text.Length == 0);
        }

        internal static bool IsRegistered(object key, Type type)
        {
            return key != null && s_Assets.TryGetValue(key, out Object asset) && AsType(asset, type) != null;
        }

        internal static Object Load(object key, Type type)
        {
            if (!IsValidKey(key))
            {
                throw new Exception("Invalid key: the reference has no runtime key.");
            }
            if (s_Assets.TryGetValue(key, out Object asset))
            {
                Object typed = AsType(asset, type);
                if (typed == null)
                {
                    throw new Exception("The asset registered for key " + key + " is not a " + type.Name + ".");
                }
                return typed;
            }
            if (!s_Placeholders.TryGetValue((key, type), out Object placeholder) || placeholder == null)
            {
                placeholder = CreatePlaceholder(type);
                s_Placeholders[(key, type)] = placeholder;
            }
            return placeholder;
        }

        internal static string SceneName(object key)
        {
            if (!IsValidKey(key))
            {
                throw new Exception("Invalid key: the reference has no runtime key.");
            }
            return s_Scenes.TryGetValue(key, out string sceneName) ? sceneName : key.ToString();
        }

        private static Object AsType(Object asset, Type type)
        {
            if (asset == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject gameObject && typeof(Component).IsAssignableFrom(type))
            {
                return gameObject.GetComponent(type);
            }
            if (asset is Component component && type == typeof(GameObject))
            {
                return component.gameObject;
            }
            return null;
        }

        private static Object CreatePlaceholder(Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return ScriptableObject.CreateInstance(type);
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // A prefab, kept outside the scene like an asset; its instances are live.
                GameObject template = PrefabStandIn.Create(type.Name);
                if (type == typeof(GameObject))
                {
                    return template;
                }
                return template.AddComponent(type);
            }
            throw new Exception("No placeholder can be made for type " + type.Name + ".");
        }
    }
}

// Stand-in for the Unity engine's AssetBundle (plain: no bundle file is read; a bundle is a blank one named
// after its file, and each asset asked of it is a blank placeholder of the asked type, named as asked).
using System;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = System.IO.Path.GetFileName(path);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest(LoadFromFile(path));
            request.Complete();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset = typeof(ScriptableObject).IsAssignableFrom(typeof(T))
                ? ScriptableObject.CreateInstance(typeof(T))
                : (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return (T)asset;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly AssetBundle _assetBundle;

        internal AssetBundleCreateRequest(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;
        }

        public AssetBundle assetBundle
        {
            get { return _assetBundle; }
        }
    }
}

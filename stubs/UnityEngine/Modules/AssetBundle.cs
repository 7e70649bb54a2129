// Stand-in for the Unity engine's AssetBundle (plain: no bundle format is read, so no bundle ever loads).
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.Complete();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle
        {
            get { return null; }
        }
    }
}

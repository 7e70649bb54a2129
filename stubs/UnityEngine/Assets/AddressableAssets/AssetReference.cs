// Stand-in for the Addressables library's AssetReference family (plain: loads what
// AddressablesStandIn has registered for the GUID, else a blank placeholder; an empty GUID fails).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        private string m_AssetGUID = "";

        [NonSerialized]
        private LoadOperation m_Operation;

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual string AssetGUID => m_AssetGUID;

        internal object RuntimeKey => m_AssetGUID ?? "";

        // The loaded asset, once this reference's load has succeeded and until it is released.
        public virtual Object Asset
        {
            get
            {
                if (m_Operation == null || !m_Operation.IsDone)
                {
                    return null;
                }
                return m_Operation.ResultObject as Object;
            }
        }

        /// <summary>
        /// Any non-null, non-empty key passes here, while Addressables also requires the GUID to
        /// parse as one.
        /// </summary>
        public virtual bool RuntimeKeyIsValid()
        {
            return AddressablesStandIn.IsValidKey(RuntimeKey);
        }

        public bool IsValid()
        {
            return m_Operation != null && !m_Operation.Released;
        }

        /// <summary>
        /// Loading again replaces the stored operation silently, unlike Addressables, which logs an
        /// error when this reference already holds a valid load.
        /// </summary>
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            object key = RuntimeKey;
            LoadOperation<TObject> operation = new LoadOperation<TObject>(() => (TObject)(object)AddressablesStandIn.Load(key, typeof(TObject)));
            m_Operation = operation;
            return new AsyncOperationHandle<TObject>(operation);
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode, bool activateOnLoad)
        {
            object key = RuntimeKey;
            LoadOperation<SceneInstance> operation = new LoadOperation<SceneInstance>(() =>
            {
                SceneInstance scene = new SceneInstance(AddressablesStandIn.SceneName(key), loadMode);
                if (activateOnLoad)
                {
                    scene.Activate();
                }
                return scene;
            });
            m_Operation = operation;
            return new AsyncOperationHandle<SceneInstance>(operation);
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent, bool instantiateInWorldSpace)
        {
            object key = RuntimeKey;
            LoadOperation<GameObject> operation = new LoadOperation<GameObject>(() =>
            {
                GameObject original = (GameObject)AddressablesStandIn.Load(key, typeof(GameObject));
                return Object.Instantiate(original, parent, instantiateInWorldSpace);
            });
            return new AsyncOperationHandle<GameObject>(operation);
        }

        /// <summary>
        /// This stub only flags the operation as released and forgets it, while Addressables also
        /// releases the asset and warns when nothing was loaded.
        /// </summary>
        public virtual void ReleaseAsset()
        {
            if (m_Operation != null)
            {
                m_Operation.Released = true;
                m_Operation = null;
            }
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            return LoadAssetAsync<TObject>();
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}

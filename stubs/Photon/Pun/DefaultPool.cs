// Stand-in for Photon PUN's default prefab pool: looks the prefab up in Resources (where the stand-in finds nothing) and
// makes an inactive copy of it.
using UnityEngine;

namespace Photon.Pun
{
    internal class DefaultPool : IPunPrefabPool
    {
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabId);
            if (prefab == null)
            {
                Debug.LogError("DefaultPool failed to load \"" + prefabId + "\". Make sure it's in a \"Resources\" folder.");
                return null;
            }

            bool wasActive = prefab.activeSelf;
            if (wasActive)
            {
                prefab.SetActive(false);
            }
            GameObject instance = Object.Instantiate(prefab, position, rotation);
            if (wasActive)
            {
                prefab.SetActive(true);
            }
            return instance;
        }

        public void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }
}

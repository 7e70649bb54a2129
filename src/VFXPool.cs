/*
 * Lazily created singleton that recycles particle-effect instances, keyed by the prefab object
 * itself. A spawn reuses the first live, inactive instance of that prefab, otherwise adds five new
 * inactive copies and uses the last. The instance is then parented, placed, scaled and activated.
 * Each copy has its particle stop actions cleared and a ParticleAutoDestroy set to disable on
 * death.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VFXPool : MonoBehaviour
{
    private const int VFX_DEFAULTINCREMENT = 5;
    private static VFXPool _instance;

    public static VFXPool Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType<VFXPool>();
                if (!_instance)
                    _instance = new GameObject("VFXPool", new[] { typeof(VFXPool) }).GetComponent<VFXPool>();
            }

            return _instance;
        }
    }

    public Dictionary<GameObject, List<GameObject>> VFXPools = new Dictionary<GameObject, List<GameObject>>();

    public static GameObject Instantiate(GameObject prefab, Vector2 position, Quaternion rotation, Vector2 scale,
        Transform parent = null)
    {
        return Instance?.Instantiate_Internal(prefab, position, rotation, scale, parent);
    }

    private GameObject Instantiate_Internal(GameObject prefab, Vector2 position, Quaternion rotation, Vector2 scale,
        Transform parent)
    {
        // Prefabs without a ParticleSystem on the root get null, and Pregenerate ignores them too.
        if (prefab.GetComponent<ParticleSystem>() == null) return null;

        GameObject availableInstance = null;
        if (VFXPools.ContainsKey(prefab))
        {
            VFXPools[prefab].Remove(null);
            // Only inactive instances qualify, so an effect becomes reusable once its object is
            // deactivated.
            availableInstance =
                VFXPools[prefab].FirstOrDefault(go => go && !go.activeInHierarchy);
        }

        if (availableInstance == null) availableInstance = AddInstancesToPool(prefab);

        availableInstance.transform.parent = parent;
        availableInstance.transform.position = position;
        availableInstance.transform.rotation = rotation;
        // Scale multiplies the prefab's own x and y scale component-wise: (2,2) with scale (1.5,1)
        // gives (3,2).
        availableInstance.transform.localScale = prefab.transform.localScale * scale;

        availableInstance.SetActive(true);

        return availableInstance;
    }

    public static void Pregenerate(GameObject prefab, int pregenPoolSize)
    {
        Instance?.Pregenerate_Internal(prefab, pregenPoolSize);
    }

    private void Pregenerate_Internal(GameObject prefab, int pregenPoolSize)
    {
        if (prefab.GetComponent<ParticleSystem>() == null) return;

        if (!VFXPools.ContainsKey(prefab))
            VFXPools[prefab] = new List<GameObject>();

        // A target below the current count adds nothing, since the loop runs zero times.
        AddInstancesToPool(prefab, pregenPoolSize - VFXPools[prefab].Count);
    }

    private GameObject AddInstancesToPool(GameObject prefab, int numberOfInstancesToAdd = VFX_DEFAULTINCREMENT)
    {
        if (!VFXPools.ContainsKey(prefab))
            VFXPools[prefab] = new List<GameObject>();

        GameObject instance = null;
        for (var i = 0; i < numberOfInstancesToAdd; i++)
        {
            instance = Instantiate(prefab);
            SetUpInstanceForPooling(instance);
            VFXPools[prefab].Add(instance);
        }

        // This is the last instance created, or null when nothing was added.
        return instance;
    }

    private void SetUpInstanceForPooling(GameObject instance)
    {
        instance.SetActive(false);

        // Keep particle systems from taking any action when they stop, and disable the instance upon death instead
        foreach (var particleSystem in instance.GetComponentsInChildren<ParticleSystem>())
        {
            var psMain = particleSystem.main;
            // StopAction None keeps Unity from destroying, disabling or calling back on each
            // system when it stops.
            psMain.stopAction = ParticleSystemStopAction.None;
        }

        // An existing ParticleAutoDestroy anywhere in the hierarchy is reused; otherwise one is
        // added to the root.
        var particleAutoDestroy = instance.GetComponentInChildren<ParticleAutoDestroy>();
        if (!particleAutoDestroy)
        {
            particleAutoDestroy = instance.AddComponent<ParticleAutoDestroy>();
        }

        particleAutoDestroy.disableOnDeath = true;
    }
}

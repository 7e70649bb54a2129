/*
 * Lazily created singleton that recycles projectile instances per weapon, keyed by UniqueHash. A
 * spawn reuses the first live, inactive instance whose CanBeReused is set. Otherwise it
 * instantiates five more inactive copies and uses the last. The chosen instance is parented,
 * placed, reset and activated. Pregenerate tops a weapon's list up to a target size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProjectilePool : MonoBehaviour
{
    private const int PROJECTILE_DEFAULTINCREMENT = 5;
    private static ProjectilePool _instance;

    protected Dictionary<int, List<ProjectileComponent>>
        _projectilePools = new Dictionary<int, List<ProjectileComponent>>();

    public static ProjectilePool Instance
    {
        get
        {
            // An existing pool in the scene is found first, and a new GameObject carrying this
            // component is created only when none exists.
            if (!_instance)
            {
                _instance = FindObjectOfType<ProjectilePool>();
                if (!_instance)
                    _instance = new GameObject("ProjectilePool", new[] { typeof(ProjectilePool) })
                        .GetComponent<ProjectilePool>();
            }

            return _instance;
        }
    }

    public static GameObject InstantiateProjectile(
        ProjectileWeapon weapon,
        Vector2 position,
        Quaternion rotation,
        int layer,
        Transform parent = null
    )
    {
        return Instance?.Instantiate_Internal(weapon, position, rotation, parent, layer);
    }

    private GameObject Instantiate_Internal(
        ProjectileWeapon weapon,
        Vector2 position,
        Quaternion rotation,
        Transform parent,
        int layer
    )
    {
        ProjectileComponent availableInstance = null;
        if (_projectilePools.ContainsKey(weapon.UniqueHash))
        {
            // Remove drops at most one null entry per call, and the predicate below skips any dead
            // entries through its own check.
            _projectilePools[weapon.UniqueHash].Remove(null);
            availableInstance = _projectilePools[weapon.UniqueHash].FirstOrDefault(
                go => go && !go.gameObject.activeInHierarchy && go.CanBeReused
            );
        }

        // Growth comes in batches of five, so a burst of spawns does not instantiate one copy per
        // shot.
        if (availableInstance == null) availableInstance = AddInstancesToPool(weapon, PROJECTILE_DEFAULTINCREMENT);

        availableInstance.transform.parent = parent;
        availableInstance.gameObject.layer = layer;
        availableInstance.transform.position = position;
        availableInstance.transform.rotation = rotation;

        availableInstance.ResetForReuse();
        availableInstance.gameObject.SetActive(true);

        return availableInstance.gameObject;
    }

    public static void Pregenerate(ProjectileWeapon weapon, int pregenPoolSize)
    {
        Instance?.Pregenerate_Internal(weapon, pregenPoolSize);
    }

    private void Pregenerate_Internal(ProjectileWeapon weapon, int pregenPoolSize)
    {
        if (!_projectilePools.ContainsKey(weapon.UniqueHash))
            _projectilePools[weapon.UniqueHash] = new List<ProjectileComponent>();

        // When the list already exceeds the target, the difference is negative and the loop in
        // AddInstancesToPool runs zero times, so the pool never shrinks.
        AddInstancesToPool(weapon, pregenPoolSize - _projectilePools[weapon.UniqueHash].Count);
    }

    private ProjectileComponent AddInstancesToPool(
        ProjectileWeapon weapon,
        int numberOfInstancesToAdd = PROJECTILE_DEFAULTINCREMENT
    )
    {
        if (!_projectilePools.ContainsKey(weapon.UniqueHash))
            _projectilePools[weapon.UniqueHash] = new List<ProjectileComponent>();

        GameObject instance = null;
        for (var i = 0; i < numberOfInstancesToAdd; i++)
        {
            instance = Instantiate(weapon.Projectile);
            SetUpInstanceForPooling(instance);
            _projectilePools[weapon.UniqueHash].Add(instance.GetComponent<ProjectileComponent>());
        }

        // After the loop this is the newest instance; with nothing added it is an existing entry,
        // which may be active, or null for an empty list.
        return _projectilePools[weapon.UniqueHash].LastOrDefault();
    }

    private void SetUpInstanceForPooling(GameObject instance)
    {
        var p = instance.GetComponent<ProjectileComponent>();

        if (p)
        {
            p.Pooled = true;
        }

        instance.SetActive(false);
    }
}

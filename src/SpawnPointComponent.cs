/*
 * Keeps every spawn point in a static dictionary keyed by a unique id and spawns networked
 * entities at it from the master client. Awake resolves id collisions, then casts down to the
 * floor to collect grid edges for spawned entities that have a grid transform. SpawnEntity creates
 * the entity as a scene object tagged with this id. It writes the floor point below Target into
 * the entity's PlayMaker reposition variable and plays the spawn effect. InitializeSpawn
 * separately raises EntitySpawned for listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using System;

/// <summary>
/// Pairs an enemy prefab with an integer weight; WeightedEnemyPool holds lists of these.
/// </summary>
[Serializable]
public class WeightedEnemy
{
    public GameObject Enemy;
    public int Weight = 1;
}

public class SpawnPointComponent : MonoBehaviour
{
    public bool Verbose;

    protected const string FSM_REPOSITION_VAR_NAME = "Reposition Target Position";
        
    public Vector2 Target = Vector2.zero;

    [Header("Spawn FX")]
    public FXDescription SpawnFX;
    protected List<Edge> _edges = new List<Edge>();

    public delegate void OnEntitySpawned(CoreEntity entity);
    public OnEntitySpawned EntitySpawned;

    public int UniqueId = -1;

    protected void Awake()
    {
        // Example: with ids 0, 1 and 3 registered and a new point set to 1, the search starts at
        // Count 3, finds 3 taken and assigns 4.
        if (UniqueId < 0 || SpawnPoints.ContainsKey(UniqueId))
        {
            int newID = SpawnPoints.Count;
            for (; SpawnPoints.ContainsKey(newID); newID++ ) { }
            UniqueId = newID;
        }

        // Dictionary.Add throws on a duplicate key, which the reassignment above prevents.
        SpawnPoints.Add(UniqueId, this);

        // Only a floor within 500 units below is found; otherwise _edges stays empty and spawned
        // grid transforms are not initialised.
        RaycastHit2D floorCheck = Physics2D.Raycast(transform.position, Vector2.down, 500, PhysicsDefines.GetFloorLayerMask());
        if (floorCheck)
        {
            GridManager.GetEdges(floorCheck.point, ref _edges);
        }
    }

    private void OnDestroy()
    {
        SpawnPoints.Remove(UniqueId);
    }

    public static Dictionary<int, SpawnPointComponent> SpawnPoints = new Dictionary<int, SpawnPointComponent>();

    public CoreEntity SpawnEntity(CoreEntity entity)
    {
		if (!GGWPUNRoomManager.IsMasterClient)
        {
            return null;
        }

        if (!entity)
        {
            return null;
        }

		// The init data carries the source entity's team and this point's UniqueId.
		CoreEntity spawnedEntity = GGWPUNUtility.PUNInstantiateSceneObject<CoreEntity>(
            entity, 
            transform.position, 
            Quaternion.identity, 
            0, 
            EntitySubComponent.CreateInitData(entity.EntityTeam, null, false, UniqueId));

        if (spawnedEntity == null)
        {
            return null;
        }

        if (spawnedEntity.HasGridTransform && _edges.Count > 0)
        {
            spawnedEntity.GridTransform.Init(_edges);
        }

        // Target is an offset from this point; the floor hit below it becomes the entity's
        // reposition target.
        RaycastHit2D floorCheck = Physics2D.Raycast((Vector2)transform.position + Target, Vector2.down, 500, PhysicsDefines.GetFloorLayerMask());
        PlayMakerFSM fsm = spawnedEntity.GetComponent<PlayMakerFSM>();
        if (fsm && floorCheck) 
        {
            FsmVector2 targetPosition = fsm.FsmVariables.GetFsmVector2(FSM_REPOSITION_VAR_NAME);
            if (targetPosition != null)
            {
                targetPosition.Value = floorCheck.point;
            }
        }
        else
        {
            // Also logged when an FSM exists but no floor was hit; an FSM lacking the variable is
            // skipped without a warning.
            Debug.LogWarning("CoreEntity::SpawnEntity Spawned entity, but no fsm component was found! or no floor was hit using physics2DRaycast.");
        }

        if (SpawnFX != null && SpawnFX.HasContent())
        {
            SpawnFX.SpawnFX(transform.position, transform.rotation);
        }

        return spawnedEntity;
    }

    /// <summary>
    /// SpawnEntity does not call this, so EntitySpawned listeners run only when a caller invokes
    /// it; a null entity is ignored.
    /// </summary>
    public void InitializeSpawn(CoreEntity spawnedEntity)
    {
        if (spawnedEntity)
        {
            EntitySpawned?.Invoke(spawnedEntity);
        }
    }

    protected void OnDrawGizmos()
    {
		Gizmos.DrawIcon(transform.position,"SpawnPoint",true,Color.blue);
	}
}

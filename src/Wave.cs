/*
 * Tracks how many enemies and how much combat value remain in a wave. It counts live entities plus
 * a buffer of enemies announced but not yet added. AddBuffer raises the buffer. AddEntity moves
 * one entity from buffer to live and subscribes to its death and destruction, and removal lowers
 * the live figures. Cleared turns true once live plus buffered count is at most
 * EntitiesLeftBeforeClear, checked on removal and in ClearBuffer. On the master client, buffer and
 * entity changes are also reported to NetworkedWaveManager, where Init registers the wave under a
 * hash.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave : ScriptableObject
{
    public int UniqueHash { get; protected set; }

    private HashSet<CoreEntity> _entities = new HashSet<CoreEntity>();
    public HashSet<CoreEntity> Entities { get { return _entities; } }
    public int LiveEntitiesLeft { get { return _entities.Count; } }
    public int EntityCountBuffer { get; protected set; }
    public int TotalEnemiesInWave { get; protected set; }

    public float LiveCombatValueLeft { get; protected set; }
    public float BufferedCombatValue { get; protected set; }
    public float TotalCombatValueLeft { get { return LiveCombatValueLeft + BufferedCombatValue; } }

    public delegate void OnEntityRemovedFromWaveEvent();
    public OnEntityRemovedFromWaveEvent OnEntityRemovedFromWave;

    public bool Cleared = false;

    public int EntitiesLeftBeforeClear = 0;

    public void Init(string id)
    {
        // The same id string always hashes to the same value, so the wave can be matched by id
        // wherever Init runs with it.
        UniqueHash = Animator.StringToHash(id);
        NetworkedWaveManager.RegisterWave(this);
    }

    public void Init(int hash)
    {
        UniqueHash = hash;
        NetworkedWaveManager.RegisterWave(this);
    }

    public void MarkWaveNotCleared()
    {
        Cleared = false;
    }

    public int EntitiesLeft()
    {
        return _entities.Count + EntityCountBuffer;
    }

    public void AddBuffer(int bufferEnemyCount, float bufferedCombatValue)
    {
        if (GGWPUNRoomManager.IsMasterClient)
        {
            NetworkedWaveManager.RegisterBufferWithWave(this, name, bufferEnemyCount, bufferedCombatValue);
        }

        EntityCountBuffer += bufferEnemyCount;
        TotalEnemiesInWave += bufferEnemyCount;
        BufferedCombatValue += bufferedCombatValue;
    }

    public float AdditionalCombatValue = 0;

    public void ClearBuffer()
    {
        EntityCountBuffer = 0;
        BufferedCombatValue = 0;
        // Example: 2 live entities with EntitiesLeftBeforeClear 2 and buffer 3 give 2 after
        // clearing, so the wave counts as cleared.
        if (EntitiesLeft() <= EntitiesLeftBeforeClear)
        {
            Cleared = true;
        }
    }

    public void AddEntity(CoreEntity entity)
    {
        if (GGWPUNRoomManager.IsMasterClient)
        {
            NetworkedWaveManager.RegisterEntityWithWave(this, name, entity);
        }
        if (entity != null)
        {
            Cleared = false;

            // Only entities with health count as live; each uses one buffer slot and moves its
            // combat weight from buffered to live, e.g. buffer 3 becomes buffer 2 with 1 live, so
            // EntitiesLeft stays 3.
            if (entity.HasHealthComponent)
            {
                _entities.Add(entity);
                LiveCombatValueLeft += entity.CombatWeight;
                BufferedCombatValue -= entity.CombatWeight;
                EntityCountBuffer--;
                entity.HealthComponent.OnDeathEvent += EntityDied;
            }
            entity.OnEntityDestroy += EntityDestroyed;
        }
    }

    private void EntityDestroyed(CoreEntity coreEntity)
    {
        LiveCombatValueLeft -= coreEntity.CombatWeight;
        _entities.Remove(coreEntity);
        // Raised once for every removal, before the clear check.
        OnEntityRemovedFromWave?.Invoke();
        if (EntitiesLeft() <= EntitiesLeftBeforeClear)
        {
            Cleared = true;
        }
    }

    private void EntityDied(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // Unsubscribing from destruction first means a death followed by destruction is counted
        // only once.
        context.CoreEntity.OnEntityDestroy -= EntityDestroyed;
        EntityDestroyed(context.CoreEntity);
    }

    public static Wave GetOrCreateWave(string id, string name)
    {
        return NetworkedWaveManager.GetOrCreateWave(id, name);
    }

    public void LogVerbose(string log)
    {
    }
}

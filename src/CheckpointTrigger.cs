/*
 * Checkpoint that activates when a CoreEntity tagged Player enters its 2D trigger, and also spawns
 * its configured FX at its own position whenever it is activated.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider2D))]
public class CheckpointTrigger : Checkpoint
{
    public FXDescription CheckpointActivatedFX = new FXDescription();

    public override void ActivateCheckpoint(bool loading)
    {
        base.ActivateCheckpoint(loading);

        CheckpointActivatedFX?.SpawnFX(transform.position, Quaternion.identity);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Skipping an already active checkpoint here avoids the base class warning each time a
        // player touches it again.
        if(Activated)
        {
            return;
        }

        CoreEntity coreEntity = collision.GetComponent<CoreEntity>();
        if (coreEntity && coreEntity.HasTag("Player"))
        {
            ActivateCheckpoint(false);
        }
    }
}

/*
 * A door that opens when the first entity enters and closes when the last one leaves. It uses the
 * entered set that the networked base class keeps the same on all clients. Opening turns off the
 * blocking collider, sets the animator flag and spawns FX. Closing does the reverse.
 */
using UnityEngine;

public class NetworkedDoor : NetworkedEntityTrigger
{
    private const string AnimatorParameter_Open = "Open";
    public Collider2D DoorEnvironmentCollision;
    public Animator DoorAnimator;

    [Header("FX")]
    public FXDescription OpenDoorFX;
    public FXDescription CloseDoorFX;

    protected override void TriggerEntered(CoreEntity entity)
    {
        base.TriggerEntered(entity);

        // The door opens only when the count reaches one, so later entries do not replay the
        // animation and FX.
        if (_enteredEntities.Count == 1)
        {
            OpenDoor();
        }
    }

    protected void OpenDoor()
    {
        DoorAnimator?.SetBool(AnimatorParameter_Open, true);

        if (DoorEnvironmentCollision)
        {
            // Turning off the environment collider lets entities walk through the opening.
            DoorEnvironmentCollision.enabled = false;

        }
        OpenDoorFX?.SpawnFX(transform.position, Quaternion.identity, null);
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        base.TriggerLeft(entity);

        // Using <= 0 instead of == 0 also closes the door if the count is already empty.
        if (_enteredEntities.Count <= 0)
        {
            CloseDoor();
        }
    }

    protected void CloseDoor()
    {
        DoorAnimator?.SetBool(AnimatorParameter_Open, false);
        if (DoorEnvironmentCollision)
        {
            DoorEnvironmentCollision.enabled = true;
        }

        CloseDoorFX?.SpawnFX(transform.position, Quaternion.identity, null);
    }

    /// <summary>
    /// In the editor, this keeps the door on the trigger-all layer, set to respond to all five
    /// teams, local-only, and not requiring all entities.
    /// </summary>
    private void OnValidate()
    {
        if (gameObject.layer != PhysicsDefines.TriggerAllLayer)
        {
            gameObject.layer = PhysicsDefines.TriggerAllLayer;
        }

        TeamFilter = EntityTeam.ET_TEAM_0_Environment | EntityTeam.ET_TEAM_1_Players | EntityTeam.ET_TEAM_2_Enemies | EntityTeam.ET_TEAM_3 | EntityTeam.ET_TEAM_4;
        if (!LocalOnly)
        {
            LocalOnly = true;
        }

        if (RequireAll)
        {
            RequireAll = false;
        }
    }
}

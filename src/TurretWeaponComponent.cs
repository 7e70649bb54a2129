/*
 * Turret that one entity can claim and one weapon manager can control. On control, the local side
 * teleports and freezes the controller at ControlPosition, grounded animation is forced, and the
 * controller's death is hooked to release the turret. Release stops firing, raises events, undoes
 * those steps and clears the claim and controller. A static set tracks turrets from PreStartClient
 * until OnDestroy or a reuse reset. Delegates and PlayMaker FSM events announce claim, control and
 * release.
 */
using HutongGames.PlayMaker.Ecosystem.Utils;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AimingComponent))]
[RequireComponent(typeof(WeaponManagerComponent))]
public class TurretWeaponComponent : EntitySubComponent {
    public delegate void OnTurretEvent(CoreEntity entity);

    public OnTurretEvent OnClaimed;
    public OnTurretEvent OnControl;
    public OnTurretEvent OnReleased;

    /// <summary>
    /// Shared by all instances. Entries are removed only in OnDestroy, which ResetForReuse also
    /// calls.
    /// </summary>
    public static HashSet<TurretWeaponComponent> Turrets = new HashSet<TurretWeaponComponent>();

    [Header("Entity control")]
    public bool FreezeController = true;

    [Header("FSM control")]
    public PlayMakerEventTarget FsmTarget;
    [EventTargetVariable("FsmTarget")]
    public PlayMakerEvent FsmOnControlEvent;
    [EventTargetVariable("FsmTarget")]
    public PlayMakerEvent FsmOnReleaseEvent;

    [HideInInspector, SerializeField]
    protected Vector2 _controlPosition;

    protected override void PreStartClient() {
        base.PreStartClient();
        Turrets.Add(this);
    }

    public override void ResetForReuse() {
        // Release must run first, while CurrentController is still set, so the controller is
        // unfrozen and the death handler removed before the references are cleared.
        Release();
        base.ResetForReuse();
        OnDestroy();
        OnClaimed = null;
        OnControl = null;
        OnReleased = null;

        CurrentClaim = null;
        CurrentController = null;
    }

    private void OnDestroy() {
        Turrets.Remove(this);
    }

    public Vector2 ControlPosition {
        get {
            // The offset is stored relative to facing and scaled by
            // FacingDirectionVectorMultiplier. For example, offset (1,0) with multiplier (-1,1)
            // gives a point one unit left of the turret. For multipliers of ±1 the setter reverses
            // the getter.
            return (Vector2)transform.position + _controlPosition * AimingComponent.FacingDirectionVectorMultiplier;
        }
        set {
            _controlPosition = AimingComponent.FacingDirectionVectorMultiplier * (value - (Vector2)transform.position);
        }
    }

    public CoreEntity CurrentClaim { get; protected set; }
    public WeaponManagerComponent CurrentController { get; protected set; }

    public void Claim(CoreEntity coreEntity) {
        CurrentClaim = coreEntity;

        OnClaimed?.Invoke(coreEntity);
    }

    public void Control(WeaponManagerComponent controller) {
        // Controlling replaces any earlier claim with the controller's own entity.
        CurrentClaim = controller.CoreEntity;
        CurrentController = controller;

        if (IsLocal && CurrentController.HasPhysicsComponent && FreezeController) {
            CurrentController.PhysicsComponent.Teleport(ControlPosition, true);
            CurrentController.PhysicsComponent.SetFreeze(true);
        }

        if (CurrentController.HasAnimationComponent) {
            CurrentController.AnimationComponent.ForceGrounded(true);
        }

        if (CurrentController.HasHealthComponent) {
            // Subscribed here and removed in Release, so the controller's death frees the turret.
            CurrentController.HealthComponent.OnDeathEvent += ReleaseOnDeath;
        }

        OnControl?.Invoke(CurrentClaim);

        if (FsmTarget != null && FsmOnControlEvent != null) {
            FsmOnControlEvent.SendEvent(null, FsmTarget, false);
        }
    }

    public void Release() {
        // Releasing a turret nobody controls only drops its claim.
        if (!CurrentController) {
            CurrentClaim = null;
            return;
        }

        // Stops the turret's weapon before the release events are raised.
        WeaponManagerComponent.StopFiringWeapon(0, true);

        OnReleased?.Invoke(CurrentClaim);

        // The release event is sent only while the target object still carries a PlayMakerFSM
        // component.
        if (FsmTarget != null && FsmOnReleaseEvent != null && FsmTarget.gameObject != null && FsmTarget.gameObject.GetComponent<PlayMakerFSM>()) {
            FsmOnReleaseEvent.SendEvent(null, FsmTarget, false);
        }

        if (IsLocal && CurrentController.HasPhysicsComponent && FreezeController) {
            CurrentController.PhysicsComponent.SetFreeze(false);
        }

        if (CurrentController.HasAnimationComponent) {
            CurrentController.AnimationComponent.ResetGrounded();
        }

        if (CurrentController.HasHealthComponent) {
            CurrentController.HealthComponent.OnDeathEvent -= ReleaseOnDeath;
        }

        CurrentClaim = null;
        CurrentController = null;
    }

    private void ReleaseOnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType) {
        Release();
    }
}

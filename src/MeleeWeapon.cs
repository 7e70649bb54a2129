/*
 * Relays the owner's animation melee start and end events, filtered by this weapon's WeaponSlot,
 * to OnMeleeStart and OnMeleeStop, which MeleeCollisionHandler listens to. EquipWeapon adds these
 * animation subscriptions and UnequipWeapon removes the same handlers, so the two stay paired.
 * DamageColliderSlots sets how many collider proxies the handler builds and which Spine slot and
 * bone each follows.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/Weapons/MeleeWeapon")]
public class MeleeWeapon : Weapon
{
    public Weapon.OnWeaponAnimationEvent OnMeleeStart;
    public Weapon.OnWeaponAnimationEvent OnMeleeStop;

    /// <summary>
    /// One hitbox: the slot with the bounding-box attachment and the bone its proxy follows.
    /// </summary>
    [System.Serializable]
    public struct ColliderSlot
    {
        [SpineSlot("", "WeaponAnimations.LinkedDataAsset", true, true)]
        public string SlotName;

        [SpineBone("", "WeaponAnimations.LinkedDataAsset")]
        public string BoneName;
    }


    [Header("Melee information")]
        public DamageDescription Damage = new DamageDescription();
        public bool CanHitAllies = false;
        public MeleeImpactType ImpactType = MeleeImpactType.None;

        public bool ExplodeOnMeleeEnd = false;
    [HideInInspectorIfNot(new string[] { "ExplodeOnMeleeEnd" })]
        public bool ExplodeOnNozzle = false;

    [HideInInspectorIfNot(new string[] { "ExplodeOnMeleeEnd" })]
        public ExplosionDescription ExplosionOnMeleeEnd = new ExplosionDescription();
    [HideInInspectorIfNot(new string[] { "ExplodeOnMeleeEnd" })]
        public Vector2 ExplosionOffset = Vector2.zero;

    [Header("FX")]
        public FXDescription ImpactFX;
        public FXDescription ImpactStopFX;
        public FXDescription SwingStartFX;
        public FXDescription SwingStopFX;
        public bool DoSwingStartOnFireStarted;

    [Header("collider")]
    public List<ColliderSlot> DamageColliderSlots = new List<ColliderSlot>();
    protected WeaponMod _wantToOverrideMeleeStart;
    protected WeaponMod _wantToOverrideMeleeStop;



    /// <summary>
    /// Runs at fire-animation start only when DoSwingStartOnFireStarted is set, spawning the start
    /// FX at every nozzle of the slot; the handler then skips its own start FX.
    /// </summary>
    protected void SwingPrepare()
    {

        if (DoSwingStartOnFireStarted)
        {
            for (int i = 0; i <Owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
            {
                SwingStartFX?.SpawnFX(Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i));
            }
        }
    }

    /// <summary>
    /// The animation component raises this for every slot, so the check keeps a weapon from
    /// reacting to another's swing; the subclass hook runs before listeners.
    /// </summary>
    public void MeleeStarted(int slot)
    {
        if(slot!= WeaponSlot)
        {
            return;
        }

        HandleMeleeStarted();
        OnMeleeStart?.Invoke(slot);
    }

    protected virtual void HandleMeleeStarted()
    {
        
    }

    public void MeleeEnded(int slot)
    {
        if (slot != WeaponSlot)
        {
            return;
        }
        HandleMeleeEnded();
        OnMeleeStop?.Invoke(slot);
    }

    protected virtual void HandleMeleeEnded()
    {
        
    }

    public override void EquipWeapon(int slot)
    {
        base.EquipWeapon(slot);

        if (Owner.AnimationComponent)
        {
            Owner.AnimationComponent.OnAnimationMeleeStarted += MeleeStarted;
            Owner.AnimationComponent.OnAnimationMeleeEnded += MeleeEnded;
            // SwingPrepare is hooked under the same flag that UnequipWeapon checks before
            // unhooking it.
            if (DoSwingStartOnFireStarted)
                Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationStarted[slot] += SwingPrepare;
        }


    }

    public override void UnequipWeapon()
    {
        base.UnequipWeapon();

        if (Owner.AnimationComponent)
        {
            Owner.AnimationComponent.OnAnimationMeleeStarted -= MeleeStarted;
            Owner.AnimationComponent.OnAnimationMeleeEnded -= MeleeEnded;

            if (DoSwingStartOnFireStarted)
                Owner.AnimationComponent.AnimationEventHandler.OnFireAnimationStarted[WeaponSlot] -= SwingPrepare;
        }
    }
}

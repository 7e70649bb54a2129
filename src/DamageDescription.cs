/*
 * Describes one kind of damage and decides, for a Photon-networked game, whether this client
 * applies it. Every Hit overload funnels into one ownership rule. A source owned by this client
 * applies its own damage, and damage from another player's owned entity is left to that player.
 * Anything else is applied on the client whose local player was hit or, when the target is not a
 * local player, on the master client. A passing hit hands this description and a knockback force
 * to the target's health component or proxy.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

[System.Serializable]
public class DamageDescription
{
    [Tooltip("The damage type used by this damage description")]
    public EDamageType DamageType = 0;
    [Tooltip("Does this damage description bypass energy shields")]
    public bool IgnoreEnergyShield = false;
    [Tooltip("Does this damage description bypass armor")]
    public bool IgnoreArmor = false;

    [Tooltip("The amount of damage this damage description applied to healthcomponents")]
    public float Damage = 1f;
    [HideInInspector]
    public int DamageWeaponHash = -1;
    [Tooltip("The amount of damage this damage description does to armor")]
    public int ArmorDamage = 1;
    [HideInInspectorIfNotAttribute(new string[] { "HasKnockBack" })]
    [Tooltip("The power of the knockback applied by this damage")]
    public float KnockbackPower = 0f;
    [Tooltip("Used by heavy impact weapons and explosions to differentiate the effect they have on the environment")]
    public bool IsForceDamage = false;
    [Tooltip("Can this damage interupt behaviour")]
    public bool DamageDoesntInterupt = false;
    public bool HasKnockBack = true;
    [Tooltip("When this damage is dealt to a weak-point, multiply it by this value")]
    public float WeakPointDamageMultiplier = 1f;

    public DamageDescription() { }
    /// <summary>
    /// Copying lets a caller change the copy's values, as the air component does when it escalates
    /// choke damage, while the original stays as configured.
    /// </summary>
    public DamageDescription(DamageDescription copy)
    {
        Damage = copy.Damage;
        DamageWeaponHash = copy.DamageWeaponHash;
        DamageType = copy.DamageType;
        ArmorDamage = copy.ArmorDamage;
        IgnoreEnergyShield = copy.IgnoreEnergyShield;
        IgnoreArmor = copy.IgnoreArmor;
        KnockbackPower = copy.KnockbackPower;
        WeakPointDamageMultiplier = copy.WeakPointDamageMultiplier;
        DamageDoesntInterupt = copy.DamageDoesntInterupt;
        IsForceDamage = copy.IsForceDamage;
    }

    public bool Hit(HealthComponentProxy hitProxy, CoreEntity source, Vector2 bulletDirection = new Vector2(), Vector2 impactPosition = new Vector2())
    {
        // A null source entity becomes a null PhotonView, which IsValidHit treats as an unowned
        // source.
        return Hit(hitProxy, source ? source.photonView : null, bulletDirection, impactPosition);
    }
    public bool Hit(HealthComponentProxy hitProxy, PhotonView source, Vector2 bulletDirection = new Vector2(), Vector2 impactPosition = new Vector2())
    {
        if (hitProxy && IsValidHit(hitProxy, source))
        {
            // Knockback is the bullet direction scaled by KnockbackPower, so a zero direction
            // gives no push. A source view without a CoreEntity passes a null source.
            hitProxy.TakeDamage(this, source?.GetComponent<CoreEntity>(), bulletDirection * KnockbackPower);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Worked cases: a source this client owns passes. A source that has an owner and is not this
    /// client's fails. A null or unowned source passes if the hit entity is the local player, and
    /// otherwise passes only on the master client. A null proxy passes only for a source this
    /// client owns.
    /// </summary>
    public static bool IsValidHit(HealthComponentProxy hitProxy, PhotonView source)
    {
        // we always want to apply the damage on pure masterclient, pure client environment, and local entity
        bool isMyEntity = source && source.IsMine;
        if (!hitProxy)
            return isMyEntity;
        bool hasLocalPlayer = hitProxy.HealthComponent.CoreEntity.IsLocalPlayer;
        bool isOtherPlayersEntity = source && source.GetComponent<CoreEntity>() && source.GetComponent<CoreEntity>().HasOwner && !source.IsMine;
        // we dont always want to apply my damage on the clients since they would apply it as well
        return isMyEntity || (!isOtherPlayersEntity && hasLocalPlayer) || (!hasLocalPlayer && !isOtherPlayersEntity && PhotonNetwork.IsMasterClient);
    }

    public bool Hit(HealthComponent hitComponent, ZENMERENNetworkBehaviour source, Vector2 bulletDirection = new Vector2(), Vector2 impactPosition = new Vector2())
    {
        if (!hitComponent)
            return false;
        return Hit(hitComponent.CoreEntity, source, bulletDirection, impactPosition);
    }


    /// <summary>
    /// This applies the same rule as IsValidHit but checks IsLocal instead of PhotonView ownership.
    /// It returns true once the rule passes, even if the entity has no health component. A source
    /// that is not a CoreEntity reaches TakeDamage as null.
    /// </summary>
    public bool Hit(CoreEntity hitEntity, ZENMERENNetworkBehaviour source, Vector2 bulletDirection = new Vector2(), Vector2 impactPosition = new Vector2())
    {
        // we always want to apply the damage on pure masterclient, pure client environment, and local entity
        bool isMyEntity = source && source.IsLocal;
        if (!hitEntity)
            return isMyEntity;
        bool hasLocalPlayer = hitEntity.IsLocalPlayer;
        bool isOtherPlayersEntity = source && source.GetComponent<CoreEntity>() && source.GetComponent<CoreEntity>().HasOwner && !source.IsLocal;
        // we dont always want to apply my damage on the clients since they would apply it as well
        if (isMyEntity || (!isOtherPlayersEntity && hasLocalPlayer) || (!hasLocalPlayer && !isOtherPlayersEntity && PhotonNetwork.IsMasterClient))
        {
            if (hitEntity.HasHealthComponent)
            {
                Vector2 force = bulletDirection * KnockbackPower;
                hitEntity.HealthComponent.TakeDamage(this, source as CoreEntity, null, force);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Damages each health component at most once, through its proxy with the highest type
    /// multiplier times the weak-point bonus. For example, a body proxy at 1 and a weak point at 1
    /// with WeakPointDamageMultiplier 2 scores 2, so the weak point is hit. The strict comparison
    /// keeps the first proxy seen when two scores tie.
    /// </summary>
    public void Hit(HashSet<HealthComponentProxy> hitProxies, CoreEntity sourceEntity, Vector2 bulletDirection = new Vector2())
    {
        var dics = hitProxies.GroupBy(hitproxy => hitproxy.HealthComponent);
        foreach (var dic in dics)
        {
            HealthComponentProxy maxDamageMultiplierProxy = null;
            float maxDamageMultiplier = 0f;
            foreach (var proxy in dic)
            {
                var totalMultiplier = proxy.DamageTakenMultipliers[DamageType] * (proxy.WeakPoint ? WeakPointDamageMultiplier : 1f);
                if (totalMultiplier > maxDamageMultiplier)
                {
                    maxDamageMultiplier = totalMultiplier;
                    maxDamageMultiplierProxy = proxy;
                }
            }
            // If no proxy scores above zero, the proxy stays null, and this Hit returns false
            // without dealing damage.
            Hit(maxDamageMultiplierProxy, sourceEntity, bulletDirection);
        }
    }
}

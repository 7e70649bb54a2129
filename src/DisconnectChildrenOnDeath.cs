/*
 * Detaches the listed child objects from an entity when it is destroyed over the network and turns
 * them into ragdolls or loose physics bodies. On client start it subscribes to the entity's
 * OnEntityDestroy event and to the health component's death event. The death handler only records
 * the killing damage type. The destroy handler sends an RPC that detaches each child that still
 * exists and passes it the entity's velocity. On pooled reuse the list is cleared and then
 * refilled a frame later from the current children.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Spine.Unity;

public class DisconnectChildrenOnDeath : EntitySubComponent
{
    public List<GameObject> ChildrenToDisconnect = new List<GameObject>();
    /// <summary>
    /// Scales the entity's velocity before it is passed to each child: a multiplier of 0.5 turns a
    /// velocity of (4, 2) into (2, 1).
    /// </summary>
    public float TransferVelocityMultiplier = 1f;
    public float ForceAwayFromCenterToApply = 0f; //Additively adding on to whatever velocity is already applied
    
    //By default we copy the last received damage type when we receive a killing blow. This can be overwritten by a killingblow though
    protected EDamageType _bufferedCauseOfDeath;

    protected override void StartClient()
    {
        base.StartClient();
        CoreEntity.OnEntityDestroy += Disconnect;

        if (HasHealthComponent)
        {
            CoreEntity.HealthComponent.OnDeathEvent += OnDeath;
        }
    }

    /// <summary>
    /// Only records the killing damage type. Detaching waits for the destroy event, and this value
    /// later tells StartRagdoll whether the cause differs from NONE.
    /// </summary>
    void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        _bufferedCauseOfDeath = killingDamageType;
    }
    

    /// <summary>
    /// CoreEntity.NetworkedDestroy raises this event only on the local instance, and not while
    /// quitting or loading a level; the detaching itself happens in RPCDisconnect.
    /// </summary>
    void Disconnect(CoreEntity coreEntity)
    {
        RPC("RPCDisconnect", coreEntity);
    }
    
    [PunRPC]
    private void RPCDisconnect(CoreEntity coreEntity)
    {
        foreach (GameObject child in ChildrenToDisconnect)
        {
            //We use the children references to make sure the child still exists
            if (child)
            {
                // Reactivates the child first, then resets its color and scale controllers so that
                // leftover tints or scaling do not carry over to the detached body.
                child.SetActive(true);
                
                //Remove active color and scale changes
                if (child.GetComponent<SkeletonColorController>())
                {
                    child.GetComponent<SkeletonColorController>().Reset();
                }

                if (child.GetComponent<ScaleController>())
                {
                    child.GetComponent<ScaleController>().Reset();
                }
                    
                // Unparenting keeps the child's world position so it can outlive the entity; any
                // pool component on the child then registers the freed object.
                child.transform.SetParent(null);

                if (child.GetComponent<AbstractObjectPool>())
                {
                    child.GetComponent<AbstractObjectPool>().RegisterObject();
                }

                Vector2 transferredVelocity = HasPhysicsComponent ? PhysicsComponent.GetVelocity(false) * TransferVelocityMultiplier : Vector2.zero;
                
                if (child.GetComponent<CustomSkeletonRagdoll>())
                {
                    //If the entity was moving upwards on death we want to temporarily suspend back layers to properly colorize things
                    LayerAutoSort layerComponent = child.GetComponent<LayerAutoSort>();
                    if (layerComponent)
                    {
                        layerComponent.SwitchToLowerPriority();
                    }
                    
                    CustomSkeletonRagdoll customRagdoll = child.GetComponent<CustomSkeletonRagdoll>();
                    //We only wanna apply our transferred velocity if we stopped being grounded already. Otherwise we are more likely to just appear doing a small hop.
                    string breakDirector = "";
                    Vector2 impactPosition = Vector2.zero;
                    if (HasHealthComponent)
                    {
                        // The last damaged proxy supplies the bone name to break at (left empty
                        // without a BoneFollower) and the impact position. A hit with zero force
                        // on a grounded entity drops the transferred velocity.
                        if (HealthComponent.LastDamagedProxy)
                        {
                            HealthComponentProxy lastProxyHit = HealthComponent.LastDamagedProxy;

                            var boneFollower = lastProxyHit.GetComponent<BoneFollower>();
                            if (boneFollower)
                            {
                                breakDirector = boneFollower.boneName;
                            }

                            impactPosition = lastProxyHit.AutoAimPosition;
                            if (HealthComponent.LastDamageForce.magnitude == 0)
                            {
                                if (HasPhysicsComponent && PhysicsComponent.Grounded)
                                {
                                    transferredVelocity = Vector2.zero;
                                }
                            }
                                
                            //FX Spawning upon disconnecting a limb
                            if (!AnimationComponent.IsBurned)
                            {
                                // A limb is removed only when the proxy is flagged to be destroyed
                                // on a killing blow, the Gore option is on, and the entity is not
                                // burned.
                                if (lastProxyHit.DestroyOnKillingBlow && Options.GetToggleValue(ToggleOptions.Gore))
                                {
                                    customRagdoll.DisableBoneAttachments(breakDirector, true);
                                    lastProxyHit.OnDestroyFX.SpawnFX(lastProxyHit.transform.position, lastProxyHit.transform.rotation);
                                }
                            }
                        }
                    }

                    //Disable the hinge break of bodypart joints if the entity has been shot into oblivion by plasma
                    if (AnimationComponent.IsBurned)
                    {
                        // The true argument includes inactive children, so every hinge under the
                        // ragdoll root stops spawning break effects.
                        foreach (SpawnFXOnHingeBreak hingeBreak in customRagdoll.RagdollRoot.GetComponentsInChildren<SpawnFXOnHingeBreak>(true))
                        {
                            hingeBreak.DisableHingeBreak();
                        }
                    }
                    
                    customRagdoll.StartRagdoll(transferredVelocity, breakDirector, impactPosition, _bufferedCauseOfDeath != EDamageType.NONE);
                }
                else if (child.GetComponent<Rigidbody2D>() && !child.GetComponent<Rigidbody2D>().isKinematic)
                {
                    // A non-kinematic rigidbody child gets an outward push. For example, with
                    // ForceAwayFromCenterToApply 3, an explosion knockback of 2 and the child
                    // directly above the entity, (0, 5) is added, so a transferred velocity of (2,
                    // 1) becomes an impulse of (2, 6).
                    float explosionKnockbackToAdd = 0;

                    if (GetComponent<ExplodeOnDeath>())
                    {
                        explosionKnockbackToAdd = GetComponent<ExplodeOnDeath>()._explosion.Damage.KnockbackPower;
                    }
                    
                    transferredVelocity += (ForceAwayFromCenterToApply + explosionKnockbackToAdd) * (Vector2)(child.transform.position - transform.position).normalized;
                    
                    child.GetComponent<Rigidbody2D>().AddForce(transferredVelocity, ForceMode2D.Impulse);
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes both handlers and empties the list before regathering, so no handlers or stale
    /// children carry over to the next use.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();
        OnDestroy();
        ChildrenToDisconnect.Clear();
        CoroutineAssistant.AssistCoroutine(DelayedGatherChildren());
    }

    /// <summary>
    /// Waits one frame before scanning, so the list stays empty for that frame. Only direct
    /// children whose name contains SpineCharacter are added.
    /// </summary>
    protected IEnumerator DelayedGatherChildren()
    {
        yield return null;
        
        foreach (Transform child in transform)
        {
            if (child.name.Contains("SpineCharacter"))
            {
                ChildrenToDisconnect.Add(child.gameObject);
            }
        }
    }
    
    void OnDestroy()
    {
        CoreEntity.OnEntityDestroy -= Disconnect;
        if (HasHealthComponent)
        {
            CoreEntity.HealthComponent.OnDeathEvent -= OnDeath;
        }
    }
}

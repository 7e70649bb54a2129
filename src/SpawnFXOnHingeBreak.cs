/*
 * Plays break FX and switches ragdoll slots to dismembered attachments when Unity breaks the
 * anchored joint on this object. In Awake, a gore break with the gore option off, or a ragdoll
 * that prevents hinge breaking, makes the joint unbreakable; otherwise the FX are pregenerated.
 * OnVFXSpawned reports each spawned object so other code can sync with the break.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(AnchoredJoint2D))]
public class SpawnFXOnHingeBreak : MonoBehaviour
{
    protected AnchoredJoint2D anchoredJoint;

    public delegate void VFXSpawnedEvent(GameObject particleSystem);

    public FXDescription FXToPlayOnBreaking;

    public bool TriggerOnParent;
    [SpineSlot(dataField = "_skeletonRenderer")]
    public List<string> SlotsToEnable = new();
    [SpineSlot(dataField = "_skeletonRenderer")]
    public List<string> SlotsToDisable = new();
    public bool IsGoreBreak = true;

    [SerializeField]
    protected SkeletonRenderer      _skeletonRenderer;
    [SerializeField]
    protected CustomSkeletonRagdoll _ragdoll;
    public VFXSpawnedEvent          OnVFXSpawned;

    private void Awake()
    {
        if (!_skeletonRenderer)
        {
            _skeletonRenderer = GetComponentInParent<SkeletonRenderer>();
        }
        if (!_ragdoll)
        {
            _ragdoll = GetComponentInParent<CustomSkeletonRagdoll>();
        }

        anchoredJoint = GetComponent<AnchoredJoint2D>();
        if ((IsGoreBreak && !Options.GetToggleValue(ToggleOptions.Gore)) ||
            (_ragdoll && _ragdoll.PreventHingesBreaking))
        {
            DisableHingeBreak();
        }
        else
        {
            FXToPlayOnBreaking.PregenerateVFX(20);
        }
    }

    /// <summary>
    /// Infinite force and torque limits mean Unity never breaks the joint.
    /// </summary>
    public void DisableHingeBreak()
    {
        anchoredJoint.breakForce = Mathf.Infinity;
        anchoredJoint.breakTorque = Mathf.Infinity;
    }

    /// <summary>
    /// Unity calls this when the joint breaks. The anchor is added without rotation or scale:
    /// position (2,1) with anchor (0.5,0) spawns the FX at (2.5,1).
    /// </summary>
    private void OnJointBreak2D(Joint2D joint)
    {
        Vector2 anchorOffset = transform.position + (anchoredJoint ? (Vector3)anchoredJoint.anchor : Vector3.zero);

        // Play particle at specific transform
        FXToPlayOnBreaking.SpawnFX(anchorOffset, transform.rotation, out GameObject particleSystemGo, transform);
        if (particleSystemGo)
        {
            // Couples this break with another event for syncing purposes
            OnVFXSpawned?.Invoke(particleSystemGo);
        }

        // Optionally spawns a second copy under the parent, using the parent's rotation.
        if (TriggerOnParent)
        {
            FXToPlayOnBreaking.SpawnFX(anchorOffset, transform.parent.rotation, out GameObject particleTransform, transform.parent);
            if (particleTransform)
            {
                OnVFXSpawned?.Invoke(particleTransform);
            }
        }

        EnableDismemberedState();
    }

    /// <summary>
    /// Lets callers spawn the parent-side FX on its own, without a joint break or slot changes.
    /// </summary>
    public void DismemberedFXOnParent()
    {
        if(TriggerOnParent)
        {
            Vector2 anchorOffset = transform.position + (anchoredJoint ? (Vector3)anchoredJoint.anchor : Vector3.zero);
            FXToPlayOnBreaking.SpawnFX(anchorOffset, transform.parent.rotation, out GameObject particleTransform, transform.parent);
            if(particleTransform)
            {
                OnVFXSpawned?.Invoke(particleTransform);
            }
        }
    }

    /// <summary>
    /// Does nothing without a ragdoll; otherwise it sets the dismembered attachment for each slot
    /// in SlotsToEnable and disables the attachment for each slot in SlotsToDisable.
    /// </summary>
    public void EnableDismemberedState()
    {
        if (!_ragdoll)
            return;

        foreach (string slotName in SlotsToEnable)
        {
            _ragdoll.SetDismemberedSlotAttachment(slotName);
        }

        foreach (string slotName in SlotsToDisable)
        {
            _ragdoll.DisableSlotAttachment(slotName);
        }
    }
}

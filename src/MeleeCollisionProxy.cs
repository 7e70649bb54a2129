/*
 * Follows a Spine bone and turns a Spine bounding-box attachment into a trigger collider,
 * forwarding trigger enter and stay as OnCollideWithObject and exit as OnStopCollideWithObject;
 * GetHits polls current contacts. LinkSlot must run before GetHits or DisableColliderProxy,
 * because it creates the rigidbody and both followers.
 */
using Spine.Unity;
using UnityEngine;

public class MeleeCollisionProxy : MonoBehaviour
{
    public delegate void OnCollideWithObjectEvent(Collider2D collider, Rigidbody2D rgbd2D, float force);

    public delegate void OnStopCollideWithObjectEvent();

    private BoundingBoxFollower _boundingBoxFollower;

    private BoneFollower _boneFollower;

    public float ActiveMeleeWeaponKnockbackForce;

    public OnCollideWithObjectEvent OnCollideWithObject;
    public OnStopCollideWithObjectEvent OnStopCollideWithObject;

    public Rigidbody2D Rgbd2D { get; protected set; }

    /// <summary>
    /// Fills the caller's array with touching colliders and returns how many were written, capped
    /// by its length.
    /// </summary>
    public int GetHits(Collider2D[] contacts)
    {
        return Rgbd2D.GetContacts(contacts);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        OnCollideWithObject?.Invoke(other, GetComponent<Rigidbody2D>(), ActiveMeleeWeaponKnockbackForce);
    }

    /// <summary>
    /// Fires every physics step while overlapping; the handler's per-swing sets stop repeats from
    /// hitting twice.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        OnCollideWithObject?.Invoke(other, GetComponent<Rigidbody2D>(), ActiveMeleeWeaponKnockbackForce);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        OnStopCollideWithObject?.Invoke();
    }

    /// <summary>
    /// Components are created on the first link and only re-enabled later. The added body is
    /// kinematic, never sleeps and reports full kinematic contacts, so triggers keep firing against
    /// kinematic or static bodies while the bone is still.
    /// </summary>
    public void LinkSlot(string slot, string bone, int layer)
    {
        Rgbd2D = GetComponent<Rigidbody2D>();
        if(!Rgbd2D)
        {
            Rgbd2D = gameObject.AddComponent<Rigidbody2D>();
            Rgbd2D.sleepMode = RigidbodySleepMode2D.NeverSleep;
            Rgbd2D.isKinematic = true;
            Rgbd2D.useFullKinematicContacts = true;
        }

        if (!_boundingBoxFollower)
        {
            _boundingBoxFollower = gameObject.AddComponent<BoundingBoxFollower>();
        }
        else
        {
            _boundingBoxFollower.enabled = true;
        }

        if (!_boneFollower)
        {
            _boneFollower = gameObject.AddComponent<BoneFollower>();
        }
        else
        {
            _boneFollower.enabled = true;
        }

        _boundingBoxFollower.isTrigger = true;
        _boneFollower.boneName = bone;
        _boundingBoxFollower.slotName = slot;
        SkeletonRenderer renderer = GetComponentInParent<SkeletonRenderer>();
        _boneFollower.skeletonRenderer = renderer;
        _boundingBoxFollower.skeletonRenderer = renderer;

        _boundingBoxFollower.Initialize(false);
        _boneFollower.Initialize();
        gameObject.layer = layer;
    }

    public void DisableColliderProxy()
    {
        _boundingBoxFollower.enabled = false;
        _boneFollower.enabled = false;
    }
}

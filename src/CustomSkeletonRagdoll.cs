/*
 * Turns a Spine skeleton into a 2D physics ragdoll with one Rigidbody2D proxy GameObject per bone,
 * then drives the skeleton from those bodies. Awake maps serialized bone names to proxy transforms
 * and hides the proxies. StartRagdoll runs BlendToRagdoll, which may first wait for a death
 * animation while sampling bone velocities. It then shows the proxies at the current pose, gives
 * them the sampled velocities, settles hinge limits after one physics step and applies the impact.
 * From then on UpdateSpineSkeleton, hooked to the skeleton's UpdateWorld, writes each proxy's
 * position and angle back into its bone; dismemberment clears slot attachments and keeps the
 * matching proxies hidden.
 */
using Spine;
using Spine.Unity;
using Spine.Unity.Examples;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sets up a ragdoll to imitate the pose and velocity that a skeleton had at the time that the Ragdoll started.
/// A Root RigidBody GameObject is configured to which various bone GameObjects are attached with joints.
/// </summary>
[RequireComponent(typeof(SkeletonRenderer))]
public class CustomSkeletonRagdoll : MonoBehaviour {
    /// <summary>
    /// Parent of the proxy hierarchy. It is mirrored to match the skeleton's scale signs, and for a
    /// non-root starting bone it takes the summed rotation of that bone's ancestors on each update.
    /// </summary>
    public Transform RagdollRoot;

    [Tooltip("The layer assigned to all of the rigidbody parts.")]
    [Spine.Unity.Examples.SkeletonRagdoll.LayerField]
    public int ColliderLayer;

    /// <summary>
    /// Chooses capsule or box colliders for bones of positive length during generation; bones of
    /// zero length always get a circle.
    /// </summary>
    public ColliderType ColliderType;
    /// <summary>
    /// When true, Awake starts the ragdoll at once with no force and an empty bone name; otherwise
    /// RagdollRoot is deactivated until StartRagdoll is called.
    /// </summary>
    public bool StartAsRagdoll = false;

    #region Inspector
    /// <summary>
    /// Top bone of the generated proxies; RootRigidBody returns the body of its proxy, and
    /// UpdateSpineSkeleton places it relative to RagdollRoot instead of a parent proxy.
    /// </summary>
    [Header("Pregeration Settings")]
    [SpineBone]
    public string startingBoneName = "";

    /// <summary>
    /// Generation stops at any bone listed here: its existing proxy is destroyed and none of its
    /// descendants get one.
    /// </summary>
    [SpineBone]
    public List<string> stopBoneNames = new List<string>();

    /// <summary>
    /// Collider thickness: capsules and boxes are this tall and this much longer than the bone, and
    /// circles get half of it as radius.
    /// </summary>
    public float PregenerationBoneWidth = .2f;
    public float PregenerationJoinAngleLimits = 60;
    /// <summary>
    /// Mass of the first generated proxy; each level down multiplies by MassFalloff, so 5 and 0.8
    /// give 5, 4, 3.2 along a chain.
    /// </summary>
    public float BaseMass = 5;
    public float MassFalloff = 0.8f;
    /// <summary>
    /// Set as the gravity scale of every generated body and also multiplies the vertical part of
    /// impact forces in ApplyImpact.
    /// </summary>
    public float GravityScale = 1f;

    /// <summary>
    /// Serialized bone-name-to-proxy map filled during generation; Awake resolves its names into
    /// _boneTable.
    /// </summary>
    [HideInInspector, SerializeField]
    public NameTransformDictionary BoneNameTable = new NameTransformDictionary();

    /// <summary>
    /// Runtime map from skeleton bone to proxy transform, used by every sync, velocity and force
    /// step.
    /// </summary>
    protected Dictionary<Bone, Transform> _boneTable = new Dictionary<Bone, Transform>();

    [Header("Ragdoll control")]
    public bool disableIK = true;

    public bool disableOtherConstraints = true;
    [Range(0f, 1f)] public float mix = 1.0f;
    /// <summary>
    /// Cleared by DeathAnimationFinished; BlendToRagdoll waits while it is true.
    /// </summary>
    protected bool _waitingForDeathAnimationEnd = true;
    /// <summary>
    /// Bones passed to DisableBoneAttachments; EnableInHierarchy keeps their proxies hidden.
    /// Repeated calls can add the same bone again, which does not change Contains checks.
    /// </summary>
    protected List<Bone> _disabledBones = new List<Bone>();

    [Header("Ragdoll Debug")]
    public bool LogVerbose;

    public bool DrawDebug;
    #endregion

    #region Properties
    /// <summary>
    /// Refreshed from the parent AnimationComponent in Start, OnEnable and StartRagdoll;
    /// SetDismemberedSlotAttachment reads its dismembered skin name.
    /// </summary>
    public SkinSet Skin { get; protected set; }
    public bool PreventHingesBreaking { get; protected set; }

    /// <summary>
    /// Body of the starting bone's proxy, or null when there is no starting bone or its proxy
    /// transform is gone.
    /// </summary>
    public Rigidbody2D RootRigidBody {
        get {
            if (_startingBone != null && _boneTable[_startingBone])
                return _boneTable[_startingBone]?.GetComponent<Rigidbody2D>();

            return null;
        }
    }

    public bool IsActive { get; protected set; }
    #endregion

    private Skeleton _skeleton;
    private ISkeletonAnimation _targetSkeletonComponent;
    private SkeletonRenderer _skeletonRenderer;
    private Bone _startingBone;

    //Workspace to avoid garbage collection:
    private static Transform ParentSpaceHelper;

    /// <summary>
    /// Time.time of the last velocity sample; CacheBonePositions skips a sample when no time has
    /// passed, so its divisor is never zero.
    /// </summary>
    private float _lastVelocityCacheStamp;
    /// <summary>
    /// Last sampled world position of each proxied bone; the velocity dictionary holds the change
    /// between the last two samples divided by the time between them.
    /// </summary>
    private Dictionary<Bone, Vector2> _cachedBonePositions = new Dictionary<Bone, Vector2>();
    private Dictionary<Bone, Vector2> _cachedBoneVelocities = new Dictionary<Bone, Vector2>();

    private void Awake() {
        _skeletonRenderer = GetComponent<SkeletonRenderer>();

        if (_skeletonRenderer == null) {
            Debug.LogError("Failed to find target Skeleton Component attached to " + gameObject.name);
            Destroy(gameObject);
            return;
        }

        // The renderer is held as ISkeletonAnimation so its UpdateWorld callback can be hooked
        // later.
        _targetSkeletonComponent = _skeletonRenderer as ISkeletonAnimation;

        _skeleton = _targetSkeletonComponent.Skeleton;
        _startingBone = _skeleton.FindBone(startingBoneName);

        // Names not found in the skeleton and missing transforms are skipped; each mapped proxy
        // starts inactive until the ragdoll is shown.
        foreach (KeyValuePair<string, Transform> keyValPair in BoneNameTable) {
            Bone bone = _skeleton.FindBone(keyValPair.Key);
            if (bone != null && keyValPair.Value)
            {
                _boneTable[bone] = keyValPair.Value;
                keyValPair.Value.gameObject.SetActive(false);
            }
        }

        // One helper transform, shared by all instances and created once; UpdateSpineSkeleton uses
        // it as scratch space to convert world values into a parent's space.
        if (ParentSpaceHelper == null)
            ParentSpaceHelper = new GameObject("ParentSpaceTransformHelper").transform;

        if (StartAsRagdoll) {
            StartRagdoll(Vector2.zero, "", Vector2.zero, false);
        } else
            RagdollRoot.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start() {
        if (GetComponentInParent<AnimationComponent>())
            Skin = GetComponentInParent<AnimationComponent>().SelectedSkinSet;
    }


    #region Public Controls
    /// <summary>
    /// Nothing in this class clears IsActive, so only the first call starts the blend and later
    /// calls return at once.
    /// </summary>
    public void StartRagdoll(Vector2 force, string bone, Vector2 impactPosition, bool preventHingesBreaking) {
        if (IsActive)
            return;

        PreventHingesBreaking = preventHingesBreaking;

        IsActive = true;


        if (GetComponentInParent<AnimationComponent>()) {
            Skin = GetComponentInParent<AnimationComponent>().SelectedSkinSet;
        }

        //1 - Wait until a certain trigger condition is met (this has to be done externally from this script)
        //2 - Wait until the death animation is complete if the skeleton renderer is on mecanim, else if it is using legacy, wait until the event has been called
        StartCoroutine(BlendToRagdoll(force, bone, impactPosition));
    }

    /// <summary>
    /// Handler for the death-animation-ended event; it ends the wait in BlendToRagdoll.
    /// </summary>
    protected void DeathAnimationFinished() {
        _waitingForDeathAnimationEnd = false;
    }

    /// <summary>
    /// Disables the slot which has an attachment attached to the provided bone.
    /// </summary>
    public void DisableBoneAttachments(string boneName, bool includeChildren) {
        Bone bone = _skeleton.FindBone(boneName);

        if (bone == null)
            return;


        // Recorded before the slots are cleared so EnableInHierarchy hides this bone's proxy when
        // the ragdoll is shown.
        _disabledBones.Add(bone);

        // Proxies with a SpawnFXOnHingeBreak play their dismember effects and switch to the
        // dismembered state.
        if (_boneTable.ContainsKey(bone)) {
            SpawnFXOnHingeBreak FX = _boneTable[bone].GetComponent<SpawnFXOnHingeBreak>();

            // Handle FX and SFX
            FX?.DismemberedFXOnParent();

            if (FX is not null)
                FX.EnableDismemberedState();
        }

        // Clears the attachment of every slot bound to this bone so it no longer renders.
        foreach (Slot slot in _skeleton.Slots) {
            if (slot.Bone == bone && slot.Attachment != null) {
                slot.Attachment = null;
            }
        }

        // Each child is looked up again by name, so every descendant is also recorded as disabled
        // and has its slots cleared.
        if (includeChildren) {
            foreach (Bone childBone in bone.Children) {
                DisableBoneAttachments(childBone.Data.Name, true);
            }
        }

    }
    #endregion

    private void OnEnable() {
        if (GetComponentInParent<AnimationComponent>()) {
            Skin = GetComponentInParent<AnimationComponent>().SelectedSkinSet;
        }
    }

    /// <summary>
    /// Swaps a slot's attachment for that slot's entry in the skin named by Skin.DismemberedSkin.
    /// It returns without change when no name is set, that skin is not in the skeleton data or the
    /// slot does not exist; if several entries match the slot index, the last one iterated wins.
    /// </summary>
    public void SetDismemberedSlotAttachment(string slotName)
    {
        Slot slot = _skeleton.FindSlot(slotName);
        int slotIndex = _skeleton.FindSlotIndex(slotName);

        // Check if the skin set has a dismembered skin
        if (string.IsNullOrEmpty(Skin.DismemberedSkin))
        {
            return;
        }

        // Get the dismembered skin from the skeleton data.
        Skin skin = _skeleton.Data.FindSkin(Skin.DismemberedSkin);

        // Look for the slot's entries and assign their attachment.

        if (skin is not null && slot is not null)
        {
            foreach (Skin.SkinEntry skinEntry in skin.Attachments)
            {
                if (skinEntry.SlotIndex == slotIndex)
                {
                    slot.Attachment = skinEntry.Attachment;
                }
            }
        }
    }

    /// <summary>
    /// Hides a slot by clearing its attachment; an unknown name does nothing.
    /// </summary>
    public void DisableSlotAttachment(string slotName)
    {
        Slot slot = _skeleton.FindSlot(slotName);
        if (slot is not null)
            slot.Attachment = null;
    }
    #region Animation Control
    /// <summary>
    /// Runs the blend from animation to physics in a fixed order: optional wait, mirroring,
    /// constraint shutdown, hook swap, placing and launching the proxies, one physics step, joint
    /// check, then the impact.
    /// </summary>
    private IEnumerator BlendToRagdoll(Vector2 force, string boneName, Vector2 impactPosition) {
        AnimationEventHandlerComponent eventHandler = GetComponent<AnimationEventHandlerComponent>();
        Animator animator = GetComponent<Animator>();
        // The Animator then steps in the physics loop, in step with the ragdoll bodies.
        if (animator)
            animator.updateMode = AnimatorUpdateMode.AnimatePhysics;

        // Only a zero force with an event handler present waits for the death animation; during
        // the wait CacheBonePositions samples bones on each world update to produce the velocities
        // handed to the bodies later. Otherwise the blend goes on after one frame.
        if (eventHandler && force.magnitude == 0) {
            eventHandler.OnDeathAnimationEnded += DeathAnimationFinished;
            _targetSkeletonComponent.UpdateWorld += CacheBonePositions;

            if (LogVerbose)
                Debug.Log("Starting to wait untill death animation completes");


            yield return new WaitWhile(() => { return _waitingForDeathAnimationEnd; });

            if (LogVerbose)
                Debug.Log("Death animation complete");

            eventHandler.OnDeathAnimationEnded -= DeathAnimationFinished;
        }
        else
            yield return null;

        // Mirrors the proxy hierarchy on each negative skeleton scale axis, e.g. ScaleX -1 with
        // ScaleY 1 gives (-1, 1, 1).
        RagdollRoot.localScale = FlipScale(_skeleton.ScaleX < 0, _skeleton.ScaleY < 0);


        // Root bones are moved to the skeleton origin before the proxies read the pose.
        foreach (Bone bone in _skeleton.Bones) {
            if (bone.Parent == null) {
                bone.X = 0;
                bone.Y = 0;
            }
        }


        DisableConstraints();

        // Replaces the sampling hook with the driving hook; removing a handler that was never
        // added has no effect, so this also holds on the path that did not wait.
        _targetSkeletonComponent.UpdateWorld -= CacheBonePositions;
        _targetSkeletonComponent.UpdateWorld += UpdateSpineSkeleton;
        RagdollRoot.gameObject.SetActive(true);


        // Proxies must be active and placed at the current pose before the sampled velocities are
        // assigned to their bodies.
        UpdateBonePositionsAndHierarchy();
        ApplyAnimationVelocitiesToBones();

        // One physics step gives the hinges joint angles to check their limits against.
        yield return new WaitForFixedUpdate();

        ErrorCheckJoints(true);


        //Impact Force
        ApplyImpact(force, impactPosition, boneName);
    }

    /// <summary>
    /// Disables any ik or constraints based on provided settings
    /// </summary>
    private void DisableConstraints() {
        // Also called on every world update, so constraint mixes stay at zero even if animation
        // sets them again.
        if (disableIK) {
            ExposedList<IkConstraint> constraints = _skeleton.IkConstraints;

            foreach (IkConstraint constraint in constraints)
                constraint.Mix = 0f;
        }

        if (disableOtherConstraints) {
            ExposedList<TransformConstraint> transformConstraints = _skeleton.TransformConstraints;

            foreach (TransformConstraint transformConstraint in transformConstraints) {
                transformConstraint.MixRotate = 0f;
                transformConstraint.MixScaleX = 0f;
                transformConstraint.MixScaleY = 0f;
                transformConstraint.MixX = 0f;
                transformConstraint.MixY = 0f;
                transformConstraint.MixShearY = 0f;
            }

            ExposedList<PathConstraint> pathConstraints = _skeleton.PathConstraints;


            foreach (PathConstraint pathConstraint in pathConstraints) {
                pathConstraint.MixRotate = 0f;
                pathConstraint.MixX = 0f;
                pathConstraint.MixY = 0f;
            }
        }
    }

    /// <summary>
    /// Runs after each world update while the ragdoll is active and turns each proxy's world pose
    /// into its bone's local X, Y and rotation in the parent's space.
    /// </summary>
    private void UpdateSpineSkeleton(ISkeletonAnimation animatedSkeleton) {
        bool flipX = _skeleton.ScaleX < 0;
        bool flipY = _skeleton.ScaleY < 0;
        // flipDiff is true when exactly one axis is negative; flipOne is true when at least one
        // is.
        bool flipDiff = flipX ^ flipY;
        bool flipOne = flipX || flipY;

        DisableConstraints();


        //handle hierarchy to update RP's
        foreach (KeyValuePair<Bone,Transform> kvPair in _boneTable)
        {
            Bone bone = kvPair.Key;
            Transform boneT = kvPair.Value;

            if (boneT && bone != null)
            {
                bool isStartingBone = bone == _startingBone;
                Transform parentTransform = null;

                if (isStartingBone)
                    parentTransform = RagdollRoot;
                else
                {
                    // A parentless bone other than the starting bone has no reference space and is
                    // left to the animation.
                    if (bone.Parent == null)
                        continue;

                    // The parent of each proxied bone other than the starting one must be in
                    // _boneTable; generation maps parents before children, so generated chains
                    // meet this.
                    parentTransform = _boneTable[bone.Parent];
                }

                if (!parentTransform)
                {
                    Debug.LogError("Failed to find a parent for b:" + bone.Data.Name);
                    continue;
                }

                // Ancestors of a non-root starting bone have no proxies, so their offset is zeroed
                // and RagdollRoot takes their summed rotation, which makes the bone's parent space
                // line up with RagdollRoot.
                if (isStartingBone && bone != _skeleton.RootBone)
                {
                    bone.Parent.X = 0;
                    bone.Parent.Y = 0;
                    RagdollRoot.localPosition = Vector3.zero;
                    RagdollRoot.localRotation = Quaternion.Euler(0, 0, GetPropagatedRotation(bone.Parent));
                }

                Vector3 pPos = parentTransform.position;
                Quaternion pRot = parentTransform.rotation;
                 
                // Copying the parent's position, rotation and lossy scale onto the helper lets the
                // inverse transforms give the proxy's pose in the bone's parent space.
                ParentSpaceHelper.position = pPos;
                ParentSpaceHelper.rotation = pRot;
                ParentSpaceHelper.localScale = parentTransform.lossyScale;


                Vector3 worldPos = boneT.position;
                Vector3 newPos = ParentSpaceHelper.InverseTransformDirection(boneT.right);
                Vector3 localPos = ParentSpaceHelper.InverseTransformPoint(worldPos);
                // Angle of the proxy's x axis in parent space, e.g. a local direction of (0, 1)
                // gives 90 degrees.
                float localAngle = Mathf.Atan2(newPos.y, newPos.x) * Mathf.Rad2Deg;

                // With only ScaleX negative an angle of 30 becomes -30; with both negative the
                // angle is kept, and only the starting bone negates its local y.
                if (flipOne)
                {
                    if (isStartingBone)
                    {
                        //the y smust flip unless xor is being used, in waich case its calculated further on
                        if (flipY)
                            localPos.y *= -1;

                        localAngle *= (flipDiff) ? -1 : 1;
                    }
                    else
                    {
                        //other bones only flip their angle when exactly one axis is flipped
                        if (flipDiff) localAngle *= -1;
                    }
                }

                bone.X = localPos.x;
                bone.Y = localPos.y;
                bone.Rotation = localAngle;



            }

        }
    }

    /// <summary>
    /// Saves the bone positions in order to get a difference between two positions and store it in the velocity cache
    /// </summary>
    private void CacheBonePositions(ISkeletonAnimation animatedSkeleton) {
        // Samples bone positions on each world update during the death animation wait.
        float dif = Time.time - _lastVelocityCacheStamp;
        if (dif <= 0)
            return;


        foreach (KeyValuePair<Bone, Transform> kvPair in _boneTable)
        {
            // World transforms are refreshed first so the sampled positions reflect the pose just
            // applied.
            kvPair.Key.UpdateWorldTransform();
            Vector2 pos = kvPair.Key.GetWorldPosition(transform);

            // The first sample only stores a position; from the second on a velocity exists, e.g.
            // a move from (0, 0) to (0.1, 0) in 0.02 s gives (5, 0).
            if (_cachedBonePositions.ContainsKey(kvPair.Key)) {
                _cachedBoneVelocities[kvPair.Key] = (pos - _cachedBonePositions[kvPair.Key]) / dif;
            }

            _cachedBonePositions[kvPair.Key] = pos;
        }

        _lastVelocityCacheStamp = Time.time;
    }

    /// <summary>
    /// Only bones sampled at least twice have a velocity to hand over; other bodies keep their
    /// current velocity.
    /// </summary>
    private void ApplyAnimationVelocitiesToBones() {

        string message = "Applying animation velocity to bones: ";
        foreach (KeyValuePair<Bone, Vector2> kvPair in _cachedBoneVelocities)
        {
            if (_boneTable[kvPair.Key] && _boneTable[kvPair.Key].GetComponent<Rigidbody2D>()) {
                if (LogVerbose)
                    message += "\n" + kvPair.Key.Data.Name + " is set to velocity " + kvPair.Value;

                _boneTable[kvPair.Key].GetComponent<Rigidbody2D>().velocity = kvPair.Value;
            }
        }

        if (LogVerbose)
            Debug.Log(message);
    }
    #endregion

    #region Spine GameObject Creation
    /// <summary>
    /// Builds or refreshes the proxy for a bone and its descendants, adding a collider, body and
    /// hinge and passing a reduced mass to each child.
    /// </summary>
    private void RecursivelyCreateBoneProxies(Transform parentboneTransform, Bone b, float mass) {
        float length = b.Data.Length;
        string boneName = b.Data.Name;

        // An existing child with the bone's name is reused, so generating again updates proxies
        // instead of duplicating them.
        GameObject jointGameObject = parentboneTransform.Find(b.Data.Name)?.gameObject;

        if (stopBoneNames.Contains(boneName)) {
            if (jointGameObject)
                DestroyImmediate(jointGameObject);
            return;
        }

        Transform jointTransform = jointGameObject?.transform;

        if (!jointGameObject) {
            jointGameObject = new GameObject(b.Data.Name);
            jointTransform = jointGameObject.transform;
            jointTransform.parent = parentboneTransform;
        }

        jointGameObject.layer = ColliderLayer;
        // _boneTable uses Dictionary.Add, which throws for a bone already mapped, so it must not
        // hold these bones before generation.
        BoneNameTable.Add(b.Data.Name, jointTransform);
        _boneTable.Add(b, jointTransform);

        // Bones of zero length get a circle with radius half the width, e.g. 0.1 for a width of
        // 0.2; longer bones get the configured shape, and any collider already present is kept.
        if (length <= 0 && !jointGameObject.GetComponent<CircleCollider2D>()) {
            CircleCollider2D c = jointGameObject.AddComponent<CircleCollider2D>();
            c.radius = PregenerationBoneWidth * .5f;
        }
        else if (length > 0 && !jointGameObject.GetComponent<Collider2D>()) {
            switch (ColliderType) {
                case global::ColliderType.Capsule:
                    CapsuleCollider2D c = jointGameObject.AddComponent<CapsuleCollider2D>();
                    c.direction = CapsuleDirection2D.Horizontal;
                    // Example: length 1 and width 0.2 give size (1.2, 0.2) centred at 0.55,
                    // reaching from 0.05 behind the joint to 0.15 past the tip.
                    c.offset = new Vector2(length * .5f + PregenerationBoneWidth * .25f, 0);
                    c.size = new Vector2(length + PregenerationBoneWidth, PregenerationBoneWidth);
                    break;
                case global::ColliderType.Box:
                    BoxCollider2D boxC = jointGameObject.AddComponent<BoxCollider2D>();
                    boxC.size = new Vector2(length + PregenerationBoneWidth, PregenerationBoneWidth);
                    boxC.offset = new Vector2(length * .5f + PregenerationBoneWidth * .25f, 0);
                    break;
            }
        }

        // An existing body is reused, but its mass and gravity scale are always overwritten.
        Rigidbody2D body = jointGameObject.GetComponent<Rigidbody2D>();
        if (body == null)
            body = jointGameObject.AddComponent<Rigidbody2D>();

        body.mass = mass;
        body.gravityScale = GravityScale;

        Rigidbody2D rb = parentboneTransform.GetComponent<Rigidbody2D>();

        // A hinge is added only when the parent transform has a Rigidbody2D and this object has no
        // Joint2D yet.
        if (rb && !jointGameObject.GetComponent<Joint2D>()) {
            HingeJoint2D c = jointGameObject.AddComponent<HingeJoint2D>();
            c.connectedBody = rb;
            // The connected anchor is the joint's origin expressed in the parent's local space.
            Vector3 anchor = jointTransform.parent.InverseTransformPoint(jointTransform.position);
            c.connectedAnchor = anchor;

            float rotation = 0;
            // Limits are symmetric around zero, e.g. 60 gives -60 to 60.
            float low = rotation - PregenerationJoinAngleLimits;
            float high = rotation + PregenerationJoinAngleLimits;

            // If the upper limit passes 180 both are shifted down a turn, e.g. 200 gives -560 to
            // -160.
            if (high > 180) {
                low -= 360;
                high -= 360;
            }

            c.limits = new JointAngleLimits2D() { min = low, max = high };
            c.useLimits = true;
        }

        // Children get mass times MassFalloff, so mass shrinks geometrically with depth.
        foreach (Bone childBone in b.Children) {
            RecursivelyCreateBoneProxies(jointTransform, childBone, mass * MassFalloff);
        }
    }

    /// <summary>
    /// Updates the boneGameObjectTable to reflect the hierachy
    /// </summary>
    protected void UpdateBonePositionsAndHierarchy() {
        // All proxies are shown or hidden first, and only then is each placed from its bone.
        foreach (KeyValuePair<Bone, Transform> kvPair in _boneTable) {
            EnableInHierarchy(kvPair.Value, kvPair.Key);
        }

        foreach (KeyValuePair<Bone, Transform> kvPair in _boneTable) {
            MatchBonePosition(kvPair.Value, kvPair.Key);
        }
    }

    /// <summary>
    /// Matches the location of the bone with a Transform
    /// </summary>
    public void MatchBonePosition(Transform transform, Bone bone) {
        // Copies the bone's local position, rotation and scale onto its proxy transform.
        if (!transform || bone == null)
            return;

        bool flipX = _skeleton.ScaleX < 0;
        bool flipY = _skeleton.ScaleY < 0;
        bool flip = flipX || flipY;

        //adjust ths scaling
        transform.localPosition = new Vector3(bone.X, bone.Y, 0);
        transform.localPosition.Scale(FlipScale(flipX, flipY));

        float rotation = bone.Rotation;
        HingeJoint2D hinge = transform.GetComponent<HingeJoint2D>();

        // Hinge limits are normalized, and mirrored when the skeleton is flipped, before the proxy
        // is rotated.
        if (hinge && hinge.useLimits) {
            CheckHingeLimits(hinge, flip);
        }

        transform.localRotation = Quaternion.Euler(0, 0, rotation);
        transform.localScale = new Vector3(bone.ScaleX, bone.ScaleY, 1);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Decides whether a bone's proxy is shown.
    /// </summary>
    protected void EnableInHierarchy(Transform transform, Bone bone) {
        if (!transform || bone == null)
            return;

        // Outside play mode every proxy is shown, whatever its dismemberment or skin state.
        if (!Application.isPlaying) {
            transform.gameObject.SetActive(true);
            return;
        }

        if (_disabledBones.Contains(bone)) {
            SpawnFXOnHingeBreak FX = transform.GetComponent<SpawnFXOnHingeBreak>();
            FX?.EnableDismemberedState();
            transform.gameObject.SetActive(false);
            return;
        }

        if (!_disabledBones.Contains(bone))
            if (!bone.Data.SkinRequired || (_skeleton.Skin != null && _skeleton.Skin.Bones.Contains(bone.Data))) {
                RecursiveSetActive(transform);
                return;
            }

        transform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks the hinge for being a broken condition and optionally warns about the issue.
    /// </summary>
    protected void CheckHingeLimits(HingeJoint2D hinge, bool flip) {
        // Works on a copy of the limits and writes it back at the end.
        JointAngleLimits2D limits = hinge.limits;

        // Swapped bounds are reordered, e.g. min 40 and max -20 become -20 to 40.
        if (limits.max < limits.min) {
            limits.max = hinge.limits.min;
            limits.min = hinge.limits.max;

            if (LogVerbose || !Application.isPlaying)
                Debug.Log("Min was larger than Max on " + hinge.name);
        }

        // A range wider than a full turn is narrowed by raising min, e.g. -400 to 50 becomes -40
        // to 50.
        if (limits.max - limits.min > 360) {
            limits.min = limits.min + 360;

            if (LogVerbose || !Application.isPlaying)
                Debug.Log("The difference between hinges was larger than 360" + hinge.name);
        }

        // A bound beyond one turn moves both limits a turn toward zero, e.g. 370 to 400 becomes 10
        // to 40.
        if (Mathf.Abs(limits.max) > 360) {
            limits.min -= 360 * Math.Sign(limits.max);
            limits.max -= 360 * Math.Sign(limits.max);

            if (LogVerbose || !Application.isPlaying)
                Debug.Log("The max of the hinge was larger than 360 " + hinge.name);
        }

        if (Mathf.Abs(limits.min) > 360) {
            limits.max -= 360 * Math.Sign(limits.min);
            limits.min -= 360 * Math.Sign(limits.min);

            if (LogVerbose || !Application.isPlaying)
                Debug.Log("The minimum of the hinge was larger than 360" + hinge.name);
        }


        // When flipped in play mode the range is mirrored, e.g. -30 to 60 becomes -60 to 30.
        if (flip && Application.isPlaying) {
            limits = new JointAngleLimits2D() { max = -limits.min, min = -limits.max };
        }

        hinge.limits = limits;
    }

    /// <summary>
    /// Shifts each limited hinge's range by whole turns until it contains the current joint angle,
    /// and writes the result only when fixJoints is true.
    /// </summary>
    public void ErrorCheckJoints(bool fixJoints) {

        foreach (KeyValuePair<Bone, Transform> kvPair in _boneTable) {
            if (kvPair.Value) {
                HingeJoint2D hinge = kvPair.Value.GetComponent<HingeJoint2D>();

                if (hinge && hinge.useLimits) {
                    float newJointAngle = hinge.jointAngle;

                    // Wraps the angle into -180 to 180 with its sign kept, e.g. 400 gives 40 and
                    // -200 gives 160.
                    newJointAngle = Mathf.Sign(hinge.jointAngle) * ((Mathf.Abs(newJointAngle) + 180) % 360 - 180);

                    if (newJointAngle < hinge.limits.min || newJointAngle > hinge.limits.max) {
                        if (LogVerbose || !Application.isPlaying)
                            Debug.LogWarning(name + " :: " + kvPair.Key + " was assigned an angle (" + newJointAngle + ") outside of the limits", hinge);
                        // If even the wrapped angle falls outside the limits, the hinge is left
                        // unchanged.
                        continue;
                    }

                    JointAngleLimits2D limits = hinge.limits;

                    // Limits move by whole turns until the raw angle is inside, e.g. an angle of
                    // 400 with limits -60 to 60 gives 300 to 420.
                    while (hinge.jointAngle < limits.min) {
                        limits.max -= 360;
                        limits.min -= 360;

                        if (LogVerbose || !Application.isPlaying)
                            Debug.LogWarning(name + " :: " + kvPair.Key + " was assigned an angle (" + hinge.jointAngle + ") under the min limit (" + hinge.limits.min + "). correct this", hinge);
                    }

                    while (hinge.jointAngle > limits.max) {
                        limits.max += 360;
                        limits.min += 360;

                        if (LogVerbose || !Application.isPlaying)
                            Debug.LogWarning(name + " :: " + kvPair.Key + " was assigned an angle (" + hinge.jointAngle + ") over the max limit (" + hinge.limits.max + "). correct this", hinge);
                    }

                    if (fixJoints) {
                        hinge.limits = limits;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Shows a proxy and each of its ancestors, stopping before RagdollRoot.
    /// </summary>
    public void RecursiveSetActive(Transform transform) {
        transform.gameObject.SetActive(true);
        Transform currentTransfrom = transform.parent;

        while (currentTransfrom != null && currentTransfrom != RagdollRoot) {
            currentTransfrom.gameObject.SetActive(true);
            currentTransfrom = currentTransfrom.parent;
        }
    }

    /// <summary>
    /// Returns -1 for each flipped axis and 1 otherwise, with z always 1.
    /// </summary>
    static private Vector3 FlipScale(bool flipX, bool flipY) {
        return new Vector3(flipX ? -1 : 1, flipY ? -1 : 1, 1);
    }

    /// <summary>
    /// Sums the local rotations of a bone and all its ancestors, e.g. 10, 20 and 30 give 60
    /// degrees; scale and shear are ignored.
    /// </summary>
    static private float GetPropagatedRotation(Bone b) {
        Bone parent = b.Parent;
        float angle = b.Rotation;

        while (parent != null) {
            angle += parent.Rotation;
            parent = parent.Parent;
        }

        return angle;
    }
    #endregion

    #region Force And Impact calculations
    /// <summary>
    /// Adds the vector straight to each proxy body's velocity, so every body gets the same velocity
    /// change whatever its mass.
    /// </summary>
    public void ApplyForceOnEntireSkeleton(Vector2 force) {
        foreach (KeyValuePair<Bone, Transform> kvPair in _boneTable)
        {
            if (_boneTable[kvPair.Key] && _boneTable[kvPair.Key].GetComponent<Rigidbody2D>()) {
                _boneTable[kvPair.Key].GetComponent<Rigidbody2D>().velocity += force;
            }
        }
    }

    /// <summary>
    /// Applies an impacting force to a rigidbody of a bone and applies force to the skeleton
    /// </summary>
    public void ApplyImpact(Vector2 force, Vector2 impactPosition, string boneName) {
        //Apply the impact on the proper bone
        Bone bone = _skeleton.FindBone(boneName);
        // The vertical part is scaled like gravity, e.g. GravityScale 2 turns (3, 1) into (3, 2).
        force.y *= GravityScale;


        // The impulse reaches the named bone only if it is mapped and its proxy exists and is
        // active; the velocity change on the whole skeleton below happens in every case.
        if (bone != null && _boneTable.ContainsKey(bone) && _boneTable[bone] && _boneTable[bone].gameObject.activeInHierarchy) {
            Rigidbody2D rigidbody = _boneTable[bone].GetComponent<Rigidbody2D>();
            if (rigidbody) {
                // The impulse is scaled by mass, so bones of any mass gain the same velocity
                // change from a given force.
                rigidbody.AddForceAtPosition(force * rigidbody.mass, impactPosition, ForceMode2D.Impulse);
            }
        }

        ApplyForceOnEntireSkeleton(force);
    }
    #endregion
}

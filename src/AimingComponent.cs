/*
 * Tracks, for each weapon slot, a raw target set by AimAtTarget and a smoothed current aim
 * position and direction, both stored as offsets from the sense position. ClampAimPos turns a
 * world target into an angle and limits it by the slot's weapon. It then eases that angle toward
 * the previous one at the weapon's rotation speed and raises OnAimingAtCurrentTarget once the two
 * are close. Over Photon the owner streams current aim offsets, and remote copies interpolate
 * between the last two packets. Raycast helpers test clear lines to a target's body proxies, and
 * crouch events move the sense point.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Random = UnityEngine.Random;

[DisallowMultipleComponent]
public class AimingComponent : EntitySubComponent
{
    /// <summary>
    /// Length given to the aim vector whenever it is set from a direction rather than from a
    /// target.
    /// </summary>
    public const float AIM_TARGET_DISTANCE = 10f;
    
    
    [Header("Facing settings")]
    public StartingFacingDirection StartingFacingDirection = StartingFacingDirection.Right;
    
    [Header("Target validation settings")]
    [Tooltip("Difference between the current angle and the angle to the target to trigger aiming at events")]
    public float AimingAtTargetValidationAngle = 5;

    /// <summary>
    /// Six entries indexed by weapon slot, holding offsets from SensePosition rather than world
    /// points.
    /// </summary>
    protected Vector2[] _currentAimPos { get; set; } = new Vector2[6];
    protected Vector2[] _rawAimPos { get; set; } = new Vector2[6];
    public Vector2[] CurrentAimDirection { get; protected set; } = new Vector2[6];
    /// <summary>
    /// Zero means no override. Any other value replaces the weapon's rotation speed in ClampAimPos.
    /// </summary>
    public float[] AimSpeedOverrides { get; protected set; } = new float[6];

    /// <summary>
    /// SmoothDamp velocity state per slot, passed by ref.
    /// </summary>
    protected float[] _currentAimSpeeds = new float[6];
    /// <summary>
    /// Angles in degrees, where 0 faces right and 180 faces left.
    /// </summary>
    protected float[] _currentAimAngles = new float[6];
    private Vector2[] _networkedAimPos = new Vector2[6];
    private float[] _networkDistance = new float[6];

    public Vector2 GetCurrentAimPos(int slot, bool relativePosition = false) => _currentAimPos[slot] + (relativePosition ? Vector2.zero : SensePosition);
    public Vector2 GetRawAimPos(int slot, bool relativePosition = false) => _rawAimPos[slot] + (relativePosition ? Vector2.zero : SensePosition);

    /// <summary>
    /// Facing is read from slot 0 alone: an x of 0 or more counts as right (1), anything else as
    /// left (-1).
    /// </summary>
    public float FacingDirection => CurrentAimDirection[0].x >= 0 ? 1 : -1;
    public Vector2 FacingDirectionVectorMultiplier => new Vector2(FacingDirection, 1);
    public Vector2 ForwardFacingVector => new Vector2(FacingDirection, 0);

    [SerializeField] private Vector2 _sensePosition = Vector2.zero;

    /// <summary>
    /// The stored offset is mirrored in x while facing left, so it is always kept as if facing
    /// right. For example, facing left, a sense point 1 unit left of the transform stores x = 1.
    /// </summary>
    public Vector2 SensePosition {
        get =>  (Vector2)transform.position + Vector2.Scale(_sensePosition, FacingDirectionVectorMultiplier);
        set { _sensePosition = Vector2.Scale(FacingDirectionVectorMultiplier, value - (Vector2)transform.position); }
    }

    /// <summary>
    /// Applies the mirrored sense offset to any origin instead of the transform's position.
    /// </summary>
    public Vector2 OffsetSenseposition(Vector2 offset)
    {
        return offset + Vector2.Scale(_sensePosition, FacingDirectionVectorMultiplier);
    }

    /// <summary>
    /// Interpolation state for remote copies: the aim at the last packet, the time since it
    /// arrived, and the server send times of the last two packets.
    /// </summary>
    private Vector2[] _positionAtLastPacket = new Vector2[6];
    private float _currentTime = 0f;
    private double _lastPacketTime = 0;
    private double _currentPacketTime = 0;

    /// <summary>
    /// Standing sense offset, saved so crouching can scale from it and crouch end can restore it.
    /// </summary>
    private Vector2 _cachedSensePos = Vector2.zero;

    protected override void PreStartClient()
    {
        base.PreStartClient();
        
        // The enum's integer value is used directly as the x component of the starting direction.
        Vector2 defaultAimDirection = new Vector2((int)StartingFacingDirection, 0);
        for (int i = 0; i < 6; ++i)
        {
            _currentAimPos[i] = defaultAimDirection * AIM_TARGET_DISTANCE;
            _rawAimPos[i] = defaultAimDirection * AIM_TARGET_DISTANCE;
            CurrentAimDirection[i] = defaultAimDirection;
            _currentAimAngles[i] = StartingFacingDirection == StartingFacingDirection.Right ? 0 : 180;
            _networkedAimPos[i] = _currentAimPos[i];

            if(HasWeaponManagerComponent) WeaponManagerComponent.OnSwitchWeapons[i] += OnSwitchWeapons;
        }

        // The offset is cached before subscribing because MoveSensePosToCrouch scales from it.
        if (HasMovementController)
        {
            _cachedSensePos = _sensePosition;
            MovementController.OnCrouch += MoveSensePosToCrouch;
            MovementController.OnCrouchEnd += MoveSensePosToOriginalPos;
        }
    }
    
    

    /// <summary>
    /// When switching away from an existing weapon, snaps the slot to its saved raw target so the
    /// new weapon's limits apply at once. A first equip with no old weapon is left alone.
    /// </summary>
    private void OnSwitchWeapons(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        if (oldWeapon != null)
        {
            AimAtTarget(_rawAimPos[slot] + SensePosition, slot, true);
        }
    }

    public Vector2 GetNozzlePosition(int slot, int nozzleIndex)
    {
        return AnimationComponent.GetNozzlePosition(slot, nozzleIndex);
    }
    
    public delegate void AimingAtCurrentTargetEvent(int slot);
    public AimingAtCurrentTargetEvent OnAimingAtCurrentTarget;

    /// <summary>
    /// The raw target is always recorded, but while a weapon with LockAimWhileFiring is firing the
    /// current aim stays unchanged.
    /// </summary>
    public virtual void AimAtTarget(Vector2 target, int slot, bool snap = false)
    {
        var activeWeapon = HasWeaponManagerComponent ? WeaponManagerComponent.ActiveWeapons[slot] : null;
        _rawAimPos[slot] = target - SensePosition;
        if(activeWeapon && activeWeapon.IsFiring && activeWeapon.LockAimWhileFiring) return;
        ClampAimPos(target, slot, snap);
    }

    /// <summary>
    /// Hook that lets subclasses replace the world target before clamping; the base does nothing.
    /// </summary>
    protected virtual void Internal_OverrideAimTarget(ref Vector2 target)
    {
    }

    protected void ClampAimPos(Vector2 target, int slot, bool snap = false)
    {
        var activeWeapon = HasWeaponManagerComponent ? WeaponManagerComponent.ActiveWeapons[slot] : null;

        Internal_OverrideAimTarget(ref target);
        Vector2 additionalAimpoint = target - SensePosition;
        Vector2 newLookDir = additionalAimpoint.normalized;

        // scale.x is the side being aimed to: the target's side if the weapon auto-flips,
        // otherwise the current facing.
        Vector2 scale = Vector2.zero;
        if (activeWeapon && activeWeapon.AutoFlipAimDirection)
        {
            scale.x = newLookDir.x < 0 ? -1 : 1;
        }
        else
        {
            scale.x = FacingDirection;
        }
        scale.y = 1;
        
        
        // The angle is measured from that side's horizontal and multiplied by the side's sign, so
        // up is positive on both sides. Facing left, a target 30 degrees up gives SignedAngle -30,
        // which becomes 30.
        float newZRot = Vector2.SignedAngle(new Vector2(scale.x, 0), newLookDir);
        newZRot *= scale.x;
        
        // Clamping happens in this mirrored space, so the up and down limits mean the same on both
        // sides.
        if (activeWeapon != null)
        {
            if (activeWeapon.IsFixedAimAngle)
            {
                newZRot = activeWeapon.FixedAimAngle;
            }
            else
            {
                ClampAngle(ref newZRot, activeWeapon);
            }
        }

        // Mirrors back to a world angle. On the left side the result is 180 minus the angle, so 30
        // becomes 150.
        newZRot *= scale.x;
        if (scale.x < 0)
        {
            newZRot += 180;
        }

        

        float rotationSpeed = 0f;

        if (activeWeapon != null)
        {
            rotationSpeed = activeWeapon.IsFiring ?  activeWeapon.FiringRotationSpeed : activeWeapon.AimingRotationSpeed;
        }


        if (AimSpeedOverrides[slot] != 0)
        {
            rotationSpeed = AimSpeedOverrides[slot];
        }

        
        // Smoothing runs only with a weapon, a positive speed and no snap. Otherwise the angle is
        // applied at once and the aiming-at event fires.
        if (activeWeapon && rotationSpeed > 0 && snap == false)
        {
            float initialRot = newZRot;
            switch (activeWeapon.AimSmoothingMethod)
            {
                case AimSmoothingMethod.SmoothDamp :
                    float deltaTime = Time.deltaTime;
                    // With zero delta time the angle stays where it was.
                    if (Mathf.Approximately(deltaTime, 0f))
                    {
                        newZRot = _currentAimAngles[slot];
                    }
                    else if (!Mathf.Approximately(Mathf.Abs(Mathf.DeltaAngle(newZRot, _currentAimAngles[slot])) / rotationSpeed, 0))
                    {
                        // The smoothing time is the remaining angular gap divided by the speed, so
                        // the speed acts as degrees per second; a 90 degree gap at speed 180 gives
                        // 0.5 s. Both angles are shifted by 90 before SmoothDampAngle and shifted
                        // back afterwards.
                        newZRot = Mathf.SmoothDampAngle(_currentAimAngles[slot] + 90, newZRot + 90, ref _currentAimSpeeds[slot], Mathf.Abs(Mathf.DeltaAngle(newZRot, _currentAimAngles[slot])) / rotationSpeed, float.PositiveInfinity, deltaTime) -90;
                    }
                    break;
                case AimSmoothingMethod.SmoothLerp :
                    // Here rotationSpeed times deltaTime is the fraction of the remaining gap
                    // closed this frame, not a number of degrees.
                    newZRot = Mathf.Lerp(_currentAimAngles[slot], newZRot, rotationSpeed * Time.deltaTime);
                    break;
                case AimSmoothingMethod.NoSmoothing :
                    // Moves at a fixed rate of rotationSpeed degrees per second.
                    newZRot = Mathf.MoveTowards(_currentAimAngles[slot], newZRot, rotationSpeed * Time.deltaTime);
                    break;
            }
            // Fires on every frame the eased angle is within AimingAtTargetValidationAngle of the
            // clamped target angle.
            if (Mathf.Abs(Mathf.DeltaAngle(newZRot, initialRot)) < AimingAtTargetValidationAngle)
            {
                OnAimingAtCurrentTarget?.Invoke(slot);
            }
        }
        else
        {
            OnAimingAtCurrentTarget?.Invoke(slot);
        }


        _currentAimAngles[slot] = newZRot;
        // The direction is rebuilt from the final angle, so it reflects clamping and smoothing
        // rather than the raw target.
        newLookDir = new Vector2(Mathf.Cos(newZRot * Mathf.Deg2Rad), Mathf.Sin(newZRot * Mathf.Deg2Rad));
        CurrentAimDirection[slot] = newLookDir;

        
        // The length keeps the true distance to the target, never less than the weapon's
        // MinAimDistance.
        float distance = Vector2.Distance(SensePosition, target);
        if (activeWeapon)
        {
            distance = Mathf.Max(distance, activeWeapon.MinAimDistance);
        }
        _currentAimPos[slot] = CurrentAimDirection[slot] * distance;

        if (activeWeapon != null)
        {
            // The weapon receives and returns a world position, which is then converted back into
            // an offset.
            _currentAimPos[slot] = activeWeapon.OverrideAimTarget(SensePosition + _currentAimPos[slot]) - SensePosition;
        }
    }

    /// <summary>
    /// The down limit is negated. MaxDownAimAngle 30 with MaxUpAimAngle 60 allows -30 to 60
    /// degrees.
    /// </summary>
    public static void ClampAngle(ref float angle, Weapon weapon)
    {
        angle = Mathf.Clamp(angle, -weapon.MaxDownAimAngle, weapon.MaxUpAimAngle);
    }

    /// <summary>
    /// The writer sends one Vector2 per slot, in order, up to the first empty slot, or just slot 0
    /// without a weapon manager. The reader reads the same way, so both sides must agree on which
    /// slots are filled to stay aligned.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting)
        {
            if (HasWeaponManagerComponent)
            {
                for (int i = 0; i < 6; ++i)
                {
                    var weapon = WeaponManagerComponent.GetActiveWeapon(i);
                    if (!weapon) break;

                    stream.SendNext(_currentAimPos[i]);
                }
            }
            else
            {
                stream.SendNext(_currentAimPos[0]);
            }
        }
        else
        {
            if (HasWeaponManagerComponent)
            {
                for (int i = 0; i < 6; ++i)
                {
                    var weapon = WeaponManagerComponent.GetActiveWeapon(i);
                    if (!weapon) break;

                    RetrieveNetworkedInformationForSlot(stream, i);
                }
            }
            else
            {
                RetrieveNetworkedInformationForSlot(stream, 0);
            }
            // Resets the elapsed time and shifts the send times, so UpdateClient spans the gap
            // between the two most recent packets.
            _currentTime = 0;
            _lastPacketTime = _currentPacketTime;
            _currentPacketTime = info.SentServerTime;
        }
    }

    private void RetrieveNetworkedInformationForSlot(PhotonStream stream, int slot)
    {
        if (stream == null) return;
        
        _networkedAimPos[slot] = (Vector2)stream.ReceiveNext();
        // Interpolation restarts from wherever the local aim is now, not from the previous
        // packet's value.
        _networkDistance[slot] = Vector2.Distance(_currentAimPos[slot], _networkedAimPos[slot]);
        _positionAtLastPacket[slot] = _currentAimPos[slot];
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        // Remote copies only. Each slot moves from its position at the last packet toward the new
        // one over the gap between the two previous sends; with sends 0.1 s apart, it is halfway
        // after 0.05 s. Vector3.Lerp clamps at the end point.
        if (!photonView.IsMine)
        {
            double timeToReachGoal = _currentPacketTime - _lastPacketTime;
            _currentTime += Time.deltaTime;
            
            
            for(int i = 0; i < 6; ++i)
            {
                _currentAimPos[i] = Vector3.Lerp(_positionAtLastPacket[i], _networkedAimPos[i],
                    (float)(_currentTime / timeToReachGoal));
            
                // The direction comes from the interpolated offset, not from an angle.
                CurrentAimDirection[i] = _currentAimPos[i].normalized;
            }
        }
    }

    /// <summary>
    /// Mirrors slot 0 only, resets its length to AIM_TARGET_DISTANCE, and recomputes its stored
    /// angle from the new facing, adding 180 when facing left.
    /// </summary>
    public void FlipAimDirection()
    {
        CurrentAimDirection[0] *= new Vector2(-1,1);
        _currentAimPos[0] = CurrentAimDirection[0] * AIM_TARGET_DISTANCE;
        _currentAimAngles[0] = Vector2.SignedAngle(new Vector2(FacingDirection, 0), CurrentAimDirection[0]);
        if (FacingDirection < 0)
        {
            _currentAimAngles[0] += 180;
        }
    }

    /// <summary>
    /// Flips only when the requested side differs from the serialized one; StartingFacingDirection
    /// itself is not changed.
    /// </summary>
    public void SetStartFacingDirection(StartingFacingDirection direction)
    {
        if (direction != StartingFacingDirection)
        {
            FlipAimDirection();
        }
    }
    
    /// <summary>
    /// Does nothing for an empty slot. Otherwise it points the slot forward at AIM_TARGET_DISTANCE
    /// and sets its stored angle to 0.
    /// </summary>
    public void ResetAim(int slot)
    {
        if (!WeaponManagerComponent.GetActiveWeapon(slot)) return;

        CurrentAimDirection[slot] = ForwardFacingVector;
        _currentAimPos[slot] = ForwardFacingVector * AIM_TARGET_DISTANCE;
        _currentAimAngles[slot] = 0;
    }

    public void OverrideAimRotationSpeed(int slot, float value)
    {
        AimSpeedOverrides[slot] = value;
    }

    public void ClearAimRotationSpeedOverride(int slot)
    {
        AimSpeedOverrides[slot] = 0;
    }

    /// <summary>
    /// Uses the transform position as the source; the raycast adds the sense offset to it.
    /// </summary>
    public BodyHitsStruct GetUnobstructedBodyArea(HealthComponent target)
    {
        return GetUnobstructedBodyPartHits(target, transform.position);
    }

    /// <summary>
    /// A missing target returns a result whose dictionary is null. Otherwise each proxy with a
    /// clear line from the offset source is mapped to its distance, and the dictionary stays null
    /// when no proxy is visible.
    /// </summary>
    public BodyHitsStruct GetUnobstructedBodyPartHits(HealthComponent target, Vector2 sourcePosition)
    {
        BodyHitsStruct result = new BodyHitsStruct();
        
        if (!target)
        {
            return result;
        }

        foreach (var proxy in target.HealthComponentProxies)
        {
            if (DoesRaycastHit(proxy.AutoAimPosition, sourcePosition))
            {
                result.HitDistancesToProxies ??= new Dictionary<HealthComponentProxy, float>();
                result.HitDistancesToProxies.Add(proxy, Vector2.Distance(proxy.AutoAimPosition, OffsetSenseposition(sourcePosition)));
            }
        }
        

        return result;
    }

    /// <summary>
    /// Casts from the given point without any sense offset. Returns true when no collider on the
    /// impassable-layer mask lies in between.
    /// </summary>
    public bool IsTargetHittableFromPoint(Vector2 targetPos, Vector2 point)
    {
        Vector2 direction = (targetPos - point).normalized;
        float distance = Vector2.Distance(targetPos, point);
        return !Physics2D.Raycast(point, direction, distance, PhysicsDefines.ImpassableLayerOnlyMask);
    }
    
    private bool DoesRaycastHit(Vector2 targetPos, Vector2 sourcePos)
    {
        Vector2 direction = (targetPos - OffsetSenseposition(sourcePos)).normalized;
        float distance = Vector2.Distance(targetPos, OffsetSenseposition(sourcePos));
        return !Physics2D.Raycast(OffsetSenseposition(sourcePos), direction, distance, PhysicsDefines.ImpassableLayerOnlyMask);
    }

    /// <summary>
    /// Only y is scaled, and always from the cached standing offset, so repeated crouch events do
    /// not compound.
    /// </summary>
    protected void MoveSensePosToCrouch()
    {
        _sensePosition.y = _cachedSensePos.y * MovementController.CrouchSizeMultiplier.y;
    }
    
    protected void MoveSensePosToOriginalPos()
    {
        _sensePosition = _cachedSensePos;
    }

    /// <summary>
    /// Removes the crouch handlers first, then replaces every per-slot array and clears the aiming
    /// event and packet timing. The arrays come back zeroed, without the starting facing that
    /// PreStartClient sets.
    /// </summary>
    public override void ResetForReuse()
    {
        base.ResetForReuse();
        OnDestroy();
        _currentAimPos = new Vector2[6];
        _rawAimPos = new Vector2[6];
        CurrentAimDirection = new Vector2[6];
        AimSpeedOverrides = new float[6];
        OnAimingAtCurrentTarget = null;
        _currentAimSpeeds = new float[6];
        _currentAimAngles = new float[6];
        _networkedAimPos = new Vector2[6];
        _networkDistance = new float[6];
        _currentTime = 0;
        _lastPacketTime = 0;
        _currentPacketTime = 0;
        _positionAtLastPacket = new Vector2[6];
        _cachedSensePos = Vector2.zero;
    }

    protected void OnDestroy()
    {
        if (MovementController != null)
        {
            MovementController.OnCrouch -= MoveSensePosToCrouch;
            MovementController.OnCrouchEnd -= MoveSensePosToOriginalPos;
        }
    }
}

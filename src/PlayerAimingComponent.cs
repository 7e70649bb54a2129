/*
 * Turns the owner's aim input into an aim target on each authority update. A mouse aims straight
 * at its position. A gamepad stick is smoothed and scaled to a crosshair distance, in one of two
 * modes picked by the active weapon: physics projectile weapons map stick deflection to distance,
 * while other weapons rotate the crosshair gradually as a normalized distance shrinks on fast
 * turns and grows over time. Three fields carry stick state across frames:
 * _lastControllerDirection, _lastValidRawControllerAimPositon and
 * _currentAdjustedControllerAimPosition. When the aim target is overridden, auto aim first tries a
 * direct ray hit, then scores on-screen hit boxes of other non-environment teams by angle and
 * distance and eases the target toward the best one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAimingComponent : AimingComponent
{
    public bool EnableAutoAim = true;
    
    [Header("Auto aim")]
    [HideInInspectorIfNot("EnableAutoAim")]
    [Tooltip("This value adds a float plateau to the auto aim distance to allow closer targets to snap easier than far away targets")]
    public float AutoAimDistanceCorrection = 7.0f;
    [HideInInspectorIfNot("EnableAutoAim")]
    public float AutoAimMaxDistance = 25.0f;

    [Header("Controller Input Adjustments")] 
    public float ControllerInputLerpSpeed = 10.0f;
    public float AutoAimLerpSpeed = 1f;
    
    /// <summary>
    /// Bounds of the crosshair offset in lerped gamepad mode; the maximum also sets the length and
    /// the lerp rate in analog mode.
    /// </summary>
    public float MinimumCrossHairDistance = 4.0f;
    public float MaximumCrossHairDistance = 12.0f;
    /// <summary>
    /// Degrees of turn that cost the whole normalized crosshair distance: with 360, a 90 degree
    /// flick subtracts 0.25.
    /// </summary>
    public float AngularCrossHairDistanceReductionSpeed = 360.0f;
    /// <summary>
    /// Per-second growth of the normalized crosshair distance while the stick is held; the next
    /// field applies while it is released.
    /// </summary>
    public float AimedCrossHairDistanceIncreaseSpeed = 3.0f;
    public float NonAimedCrossHairDistanceIncreaseSpeed = 1.0f;
    
    /// <summary>
    /// Stick magnitudes at or below this count as released.
    /// </summary>
    protected const float STICK_DEADZONE = 0.1f;

    /// <summary>
    /// Last valid raw direction which was used to lerp towards besides a paused update call
    /// </summary>
    protected Vector2 _lastControllerDirection = Vector2.left;
    
    /// <summary>
    /// Last direction, which was used for aiming
    /// Gets changed by the imput of <see cref="_lastValidRawControllerAimPositon"/>
    /// </summary>
    protected Vector2 _currentAdjustedControllerAimPosition = Vector2.zero;
    
    /// <summary>
    /// Last stick vector above the deadzone, or a horizontal snap direction; both gamepad modes
    /// move _currentAdjustedControllerAimPosition toward it.
    /// </summary>
    protected Vector2 _lastValidRawControllerAimPositon;
    /// <summary>
    /// Position from 0 to 1 between minimum and maximum crosshair distance in lerped mode; analog
    /// mode holds it at zero.
    /// </summary>
    protected float _normalizedCrossHairdistance;

    protected override void StartClient()
    {
        base.StartClient();

        // Seeds all three stick vectors horizontally along the starting facing direction, so the
        // first gamepad frame has a direction to rotate from.
        _lastControllerDirection = new Vector2((float)StartingFacingDirection, 0.0f);
        _currentAdjustedControllerAimPosition = new Vector2((float)StartingFacingDirection, 0.0f);
        _lastValidRawControllerAimPositon = new Vector2((float)StartingFacingDirection, 0.0f);
    }

    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();

        // While paused or loading, the aim is not updated and keeps its last value.
        if (LevelManager.Paused || GGWPUNLevelLoadManager.LoadingLevel)
        {
            return;
        }
        if (!HasOwner || !Owner.InputComponent)
        {
            return;
        }
        
        // The input device is checked every frame, so switching between mouse and gamepad takes
        // effect immediately.
        if (Owner.InputComponent.IsUsingGamepad)
        {
            CalculateAimDirectionController();
        }
        else
        {
            CalculateAimPosMouse();
        }
    }

    protected override void Internal_OverrideAimTarget(ref Vector2 target)
    { 
        // Auto aim needs all four of these: a gamepad, the component flag, a weapon that allows it
        // and the aim assist option; otherwise target is left as passed.
        if (Owner.InputComponent.IsUsingGamepad && EnableAutoAim && WeaponManagerComponent.DefaultActiveWeapon.AllowAutoAim && Options.GetToggleValue(ToggleOptions.AimAssist))
        {
            PerformAutoAim(ref target);
        }
    }

    private void PerformAutoAim(ref Vector2 target)
    {
        float currentTargetScore = 0.0f;
        // Fallback value that stays unchanged if no candidate scores above zero.
        Vector2 targetTransformPosition = target;

        int rayMask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(EntityTeam);
        Vector2 directionRay = (target - SensePosition).normalized;
        
        //Check ray again for AutoAim
        RaycastHit2D rayHit = Physics2D.Raycast(SensePosition, directionRay, AutoAimMaxDistance, rayMask);
        // The direct hit is only considered when its point lies inside the camera view.
        if (rayHit && GameCamera.IsWithinCameraBounds(rayHit.point))
        {
            HealthComponentProxy proxy = rayHit.collider.gameObject.GetComponent<HealthComponentProxy>();
            if (proxy)
            {
                //Prefer aown hit
                Vector2 targetPosition = GetProjectedPosition(proxy, GetActiveWeaponProjectileSpeed(), GetNozzlePosition(0, 0));
                // A directly hit proxy wins outright if its lead-adjusted position lies within its
                // own allowed angle of the aim ray.
                if (Vector2.Angle(directionRay, (targetPosition - SensePosition).normalized)  < proxy.AllowedAngleOffsetToTarget)
                {
                    // Eases from the current aim toward the proxy's auto aim point, not its
                    // projected position; with speed 1 at 60 frames per second it moves about 1.7
                    // percent per frame. The return skips the team scan.
                    target = Vector2.Lerp(GetCurrentAimPos(0), proxy.AutoAimPosition, Time.deltaTime * AutoAimLerpSpeed);
                    return;
                }
            }
        }
        
        //Iterate through all healthComponents and find the one closest towards the input
        foreach (EntityTeam team in EnumValueCollections.ENTITY_TEAMS)
        {
            // The own team and the environment team are never candidates.
            if (team == EntityTeam || team == EntityTeam.ET_TEAM_0_Environment)
            {
                continue;
            }
            
            GetBestTargetFromList(team, directionRay, ref currentTargetScore, ref targetTransformPosition);
        }

        // A score of zero means no candidate qualified, and the target stays as passed.
        if (currentTargetScore > 0.0f)
        {
            target = Vector2.Lerp(GetCurrentAimPos(0), targetTransformPosition, Time.deltaTime * AutoAimLerpSpeed);
        }
    }

    public void GetBestTargetFromList(EntityTeam team, Vector2 direction, ref float currentTargetScore, ref Vector2 currentAdjustedTargetPosition)
    {
        HashSet<CoreEntity> currentList = CoreEntity.All[team];
        foreach (CoreEntity entity in currentList)
        {
            // Off-screen entities are never scored.
            if (GameCamera.IsWithinCameraBounds(entity, 0.0f))
            {
                GetAngleDifferenceForTargetEntity(entity, direction, ref currentTargetScore, ref currentAdjustedTargetPosition);
            }
        }
    }
    
    protected void GetAngleDifferenceForTargetEntity(CoreEntity entity, Vector2 direction, ref float currentTargetScore, ref Vector2 targetReference)
    {
        if (!entity.HasHealthComponent)
        {
            return;
        }
        
        float projectileSpeed = GetActiveWeaponProjectileSpeed();
        float targetDistance;
        Vector2 targetDirection;
        int rayMask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(EntityTeam);
       
        Vector2 nozzlePosition = GetNozzlePosition(0, 0);
        foreach (HealthComponentProxy proxy in entity.HealthComponent.HealthComponentProxies)
        {
            // A proxy with no positive allowed angle opts out of auto aim.
            if (proxy.AllowedAngleOffsetToTarget <= 0.0f)
            {
                continue;
            }
            
            Vector2 targetPosition = GetProjectedPosition(proxy, projectileSpeed, nozzlePosition);
            // Angle between the aim direction and the lead-adjusted hit box, measured from
            // SensePosition.
            float directionTargetAngle = Vector2.Angle(direction, (targetPosition - SensePosition).normalized);
            if (directionTargetAngle > proxy.AllowedAngleOffsetToTarget)
            {
                continue;
            }
                    
            // Allowed 10 degrees at an angle of 2 gives (10-2)/2 = 4; at 13 units with correction
            // 7 it becomes 4/20 = 0.2. An angle of exactly zero divides to positive infinity, so a
            // perfectly aligned box outranks every other.
            float currentTargetHitBoxScore = (proxy.AllowedAngleOffsetToTarget - directionTargetAngle)/ directionTargetAngle;
            targetDistance = (targetPosition - SensePosition).magnitude;
            currentTargetHitBoxScore /= AutoAimDistanceCorrection + targetDistance;

            // Only strictly higher scores replace the best; a score of zero, at an angle equal to
            // the allowed offset, never does.
            if (!(currentTargetScore < currentTargetHitBoxScore))
            {
                continue;
            }
            
            targetDirection = (targetPosition - SensePosition).normalized;
            // The occlusion raycast runs only for a candidate that would win, and only a hit on
            // the impassable layer disqualifies it.
            RaycastHit2D hit = Physics2D.Raycast(SensePosition, targetDirection, targetDistance, rayMask);
            if(hit && hit.collider.gameObject.layer == PhysicsDefines.ImpassableLayer)
            {
                continue;
            }
            
            currentTargetScore = currentTargetHitBoxScore;
            targetReference = targetPosition;
        }
    }

    /// <summary>
    /// Calculates the projected position of the target
    /// </summary>
    protected Vector2 GetProjectedPosition(HealthComponentProxy proxy, float projectileSpeed, Vector2 nozzlePosition)
    {
        // Starts from the proxy's auto aim point; without a projectile speed no lead is applied.
        Vector2 tempPosition = proxy.AutoAimPosition;
        float timePlateau = 0.0f;
        if (projectileSpeed > 0.0f)
        {
            //With PhysicsComponent
            timePlateau = (tempPosition - nozzlePosition).magnitude / projectileSpeed;
            if (proxy.HealthComponent.HasPhysicsComponent)
            {
                tempPosition += proxy.HealthComponent.PhysicsComponent.GetVelocity(true) * timePlateau;
            }
        }
        return tempPosition;
    }

    /// <summary>
    /// Gets the projectile movement speed of the current active weapon
    /// </summary>
    protected float GetActiveWeaponProjectileSpeed()
    {
        RangedWeapon rangedWeapon = WeaponManagerComponent.DefaultActiveWeapon as RangedWeapon;
        if (rangedWeapon)
        {
            ProjectileMovementComponent movementComponent = rangedWeapon.Projectile.GetComponent<ProjectileMovementComponent>();
            
            if (movementComponent)
            {
                // With random speed the mean is used: min 10 and max 20 give 15.
                return movementComponent.RandomMovementSpeed 
                    ? (movementComponent.MinRandomMovementSpeed + movementComponent.MaxRandomMovementSpeed) * 0.5f
                    : movementComponent.Speed;
            }
        }

        return 0.0f;
    }
    
    /// <summary>
    /// Returns aim direction based off mouse position relative to character
    /// </summary>
    public virtual Vector2 CalculateAimPosMouse()
    {
        // Mouse input is passed straight to AimAtTarget as a position.
        AimAtTarget(Owner.InputComponent.AimInput, 0);
        return CurrentAimDirection[0]; 
    }

    /// <summary>
    /// Returns aim direction based off gamepad joystick orientation
    /// </summary>
    public virtual Vector2 CalculateAimDirectionController()
    {
        Vector2 rawDirection;
        // Physics projectile weapons use analog aiming, where deflection sets distance; every
        // other weapon type uses lerped rotation.
        switch (WeaponManagerComponent.DefaultActiveWeapon)
        {
            case PhysicsProjectileWeapon _:
                rawDirection = HandleAnalogGamepadAimDirection();
                break;
            default:
                rawDirection = HandleLerpedGamepadAimDirection();
                break;
        }
        // Both handlers return an offset, which is added to SensePosition to form the aim point.
        AimAtTarget(SensePosition + rawDirection, 0);
        return CurrentAimDirection[0];
    }

    private Vector2 HandleLerpedGamepadAimDirection()
    {
        Vector2 rawControllerAimInput = Owner.InputComponent.AimInput;
        
        //Use last know stick input, if controller stick is in deadzone
        if (rawControllerAimInput.magnitude > STICK_DEADZONE)
        {
            // Mathf.Sign returns 1 for zero, so a purely vertical stick remembers facing right.
            _lastControllerDirection = new Vector2(Mathf.Sign(rawControllerAimInput.x), 0.0f);
            float angle = Vector2.Angle(_currentAdjustedControllerAimPosition, rawControllerAimInput);
            _lastValidRawControllerAimPositon = rawControllerAimInput;
            
            // A sharp turn shrinks the crosshair toward its minimum distance, and holding the
            // stick regrows it at the aimed speed per second.
            _normalizedCrossHairdistance -= angle / AngularCrossHairDistanceReductionSpeed;
            _normalizedCrossHairdistance += AimedCrossHairDistanceIncreaseSpeed * Time.deltaTime;
        }
        else
        {
            // With horizontal snap on, a released stick turns the crosshair back toward the last
            // horizontal side; otherwise it keeps the last stick direction.
            if (Options.GetToggleValue(ToggleOptions.HorizontalAimSnap))
            {
                _lastValidRawControllerAimPositon = _lastControllerDirection;
            }
            _normalizedCrossHairdistance += NonAimedCrossHairDistanceIncreaseSpeed * Time.deltaTime;
        }

        _normalizedCrossHairdistance = Mathf.Clamp01(_normalizedCrossHairdistance);
        // A normalized value of 0.5 gives Lerp(4, 12, 0.5) = 8 units with the default bounds.
        float crosshairDistance = Mathf.Lerp(MinimumCrossHairDistance, MaximumCrossHairDistance, _normalizedCrossHairdistance);

        //Using last valid aim position
        //Lerp rotation
        float signedAngle = Vector2.SignedAngle(_currentAdjustedControllerAimPosition, _lastValidRawControllerAimPositon);
        // Rotates by a fraction of the signed angle to the target direction; Mathf.Lerp clamps the
        // fraction to 1, so a long frame never overshoots.
        _currentAdjustedControllerAimPosition = _currentAdjustedControllerAimPosition.Rotate(Mathf.Lerp(0.0f, signedAngle, Time.deltaTime * ControllerInputLerpSpeed));

        // Only the direction of the adjusted vector is used; its length comes from
        // crosshairDistance.
        return crosshairDistance * _currentAdjustedControllerAimPosition.normalized;
    }
    
    private Vector2 HandleAnalogGamepadAimDirection()
    {
        Vector2 rawControllerAimInput = Owner.InputComponent.AimInput;
        // Kept at zero so that switching to a lerped weapon starts the crosshair at its minimum
        // distance.
        _normalizedCrossHairdistance = 0.0f;

        //Use last know stick input, if controller stick is in deadzone
        if (rawControllerAimInput.magnitude > STICK_DEADZONE)
        {
            _lastControllerDirection = new Vector2(Mathf.Sign(rawControllerAimInput.x), 0.0f);
            _lastValidRawControllerAimPositon = rawControllerAimInput;
        }
        else if (Options.GetToggleValue(ToggleOptions.HorizontalAimSnap))
        {
            // The half-length snap vector settles the crosshair at half the maximum distance, 6
            // units by default.
            _lastValidRawControllerAimPositon = _lastControllerDirection * 0.5f;
        }

        // The rate grows with the square of the lerp speed: 10*10/12 is about 8.3 per second,
        // about 0.14 of the remaining gap per frame at 60 frames per second, with t clamped to 1.
        _currentAdjustedControllerAimPosition = Vector2.Lerp(_currentAdjustedControllerAimPosition, _lastValidRawControllerAimPositon, Time.deltaTime * (ControllerInputLerpSpeed * ControllerInputLerpSpeed / MaximumCrossHairDistance));

        // The stick magnitude, clamped to 1 by Mathf.Lerp, scales the maximum distance; full
        // deflection gives 12 units.
        return _currentAdjustedControllerAimPosition.normalized * Mathf.Lerp(0.0f, MaximumCrossHairDistance, _currentAdjustedControllerAimPosition.magnitude);
    }
}

/*
 * Launches physics projectiles on ballistic arcs in one of two modes. In variable-force mode,
 * OverrideAimTarget turns the cursor's distance from the sense position into a speed stored in
 * _bufferedForce. It then solves the launch angle whose arc at that speed passes through the
 * cursor, and returns a point along that angle so aiming follows the arc. SpawnDamageObject later
 * launches along the aim direction with the buffered speed. In fixed-angle mode the aim is left
 * alone, and each shot computes the speed needed to reach the raw aim position at the current aim
 * angle. GetTrajectory_Internal steps the same launch forward in time for a preview.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Custom/Weapons/PhysicsProjectileWeapon")]
public class PhysicsProjectileWeapon : RangedWeapon
{
	[HideInInspectorIf("FixedFiringAngle")]
	[FormerlySerializedAs("ThrowForce")]
	public float MaxThrowForce = 30.0f;
	
	[HideInInspectorIf("FixedFiringAngle")]
	public float MinThrowForce = 10;
	[HideInInspectorIf("FixedFiringAngle")]
	public float MaxForceDistance = 10;
	[Header("Physics weapon settings")]
	public bool FixedFiringAngle = false; 

	/// <summary>
	/// Distance along the solved launch direction at which OverrideAimTarget places the returned
	/// aim point.
	/// </summary>
	public const int AIMTARGET_DISTANCE_OVERRIDE = 25;
	
	protected PhysicsProjectileComponent _projectile;
	
	/// <summary>
	/// Written only in OverrideAimTarget, so a variable-force throw or preview uses whatever speed
	/// the last aim update left.
	/// </summary>
	protected float _bufferedForce = 0; // This is a buffer for our force value during aim


	protected override GameObject SpawnDamageObject(Vector2 position, Vector2 dir, int nozzleIndex)
	{
		var projectile = base.SpawnDamageObject(position, dir, nozzleIndex);
		
		if (projectile)
		{
			_projectile = projectile.GetComponent<PhysicsProjectileComponent>();
		}
		else
		{
			_projectile = null;
		}

		// Returns null both when nothing was spawned and when the spawned object has no
		// PhysicsProjectileComponent.
		if (_projectile == null)
		{
			return null;
		}

		// The launch direction is re-read from the animation component, so the dir argument only
		// reaches the base spawn, which uses it for rotation.
		dir = Owner.AnimationComponent.GetAimDirection(WeaponSlot, nozzleIndex);
		
		if (FixedFiringAngle)
		{
			_projectile.Launch(position, GetRequiredForceAtAngle(dir, Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, nozzleIndex), Owner.AimingComponent.GetRawAimPos(WeaponSlot, false)));
		} else
		{
			_projectile.Launch(position, dir * _bufferedForce);
		}
		
		return _projectile.gameObject;
	}

	public override Vector2 OverrideAimTarget(Vector2 inTargetPosition)
	{
		if (FixedFiringAngle)
		{
			return inTargetPosition;
		}
		
		Vector2 targetPositionToProjectileStartPosition = inTargetPosition - Owner.AimingComponent.SensePosition;

		// Mathf.Lerp clamps t to 0..1. Example: Min 10, Max 30, MaxForceDistance 10 and a cursor 5
		// units away give t 0.5 and force 20; a cursor 15 units away gives 30.
		_bufferedForce = Mathf.Lerp(MinThrowForce, MaxThrowForce, targetPositionToProjectileStartPosition.magnitude / MaxForceDistance);

		// Figure out direction that will match throw path through our cursor just based on the min and max throw force
		var dir = GetLaunchAngle(Owner.AimingComponent.GetNozzlePosition(WeaponSlot, 0), inTargetPosition, _bufferedForce);
		
		if (DebugWeapon)
		{
			DebugDrawer.DrawArrow(Owner.AimingComponent.GetNozzlePosition(WeaponSlot, 0), inTargetPosition, Color.red , 0.1f, 0f);
			DebugDrawer.DrawArrow(Owner.AimingComponent.GetNozzlePosition(WeaponSlot, 0), Owner.AimingComponent.GetNozzlePosition(WeaponSlot, 0) + dir * _bufferedForce , Color.blue , 0.1f, 0f);
		}
		
		// Figure out position of result that will visually match what we see in the trajectory
		return Owner.AimingComponent.GetNozzlePosition(WeaponSlot, 0) + dir * AIMTARGET_DISTANCE_OVERRIDE;
	}

	/// <summary>
	/// Seconds between preview samples: point i is taken at time i * 0.05.
	/// </summary>
	protected const float _trajectoryTimeStep = 0.05f;
	public override List<Vector3> GetTrajectory_Internal()
    {
        _trajectory.Clear();
        // Get aim direction
        Vector2 dir = Owner.AnimationComponent.GetAimDirection(WeaponSlot, 0);
        
        // Starting velocity vector for throwing
        Vector2 forceVector = dir * _bufferedForce;
        
        if (FixedFiringAngle)
        {
	        // Uses the same speed solution as the real fixed-angle launch, so the preview matches
	        // the throw.
	        forceVector = GetRequiredForceAtAngle(dir, Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0), Owner.AimingComponent.GetRawAimPos(WeaponSlot, false));
        }
        
        // Starting positions for throwing
        Vector2 origin = Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0);
        Vector2 previous = origin;

        _trajectory.Add(origin);
        
        int layerMask = PhysicsDefines.ImpassableLayerOnlyMask;

        bool includeStairs = false;
        bool collideWithTwoWayPlatforms = false;
        if (Projectile.GetComponent<PhysicsComponent>())
        {
	        includeStairs = Projectile.GetComponent<PhysicsComponent>().CollideWithStairs;
	        collideWithTwoWayPlatforms = Projectile.GetComponent<PhysicsComponent>().CollideWithTwoWayPassable; 
        }
        
        // Two-way platforms join the mask only when the projectile's PhysicsComponent collides
        // with them.
        if (collideWithTwoWayPlatforms)
        {
	        layerMask |= PhysicsDefines.TwoWayPassableLayerOnlyMask;
        }
	              
        for (int i = 1; i < TrajectoryPoints; i++)
        {
            // Position at next timestep given by: P0 + vt + 1/2gt^2   
            // Take a snapshot of our results at this position
            float time = _trajectoryTimeStep * i;
            // Example at i = 2: time is 0.1, so with velocity (10,10) and gravity (0,-9.81) the
            // point is origin + (1, 1 - 0.049).
            Vector2 result = origin + forceVector * time + Physics2D.gravity * (time * time) / 2f;
            // The two-way mask is used only on descending segments, so the preview arc passes up
            // through such platforms and lands on them from above. At most 16 hits per segment are
            // examined, the size of _cachedhitInfo.
            int hits = Physics2D.RaycastNonAlloc(previous, (result - previous).normalized, _cachedhitInfo, (result - previous).magnitude,
	            result.y < previous.y ? layerMask : PhysicsDefines.ImpassableLayerOnlyMask);

	        for (int j = 0; j < hits; j++)
	        {
		        if (_cachedhitInfo[j].collider.gameObject.layer == PhysicsDefines.ImpassableLayer)
		        {
			        _trajectory.Add(_cachedhitInfo[j].point);
			        return _trajectory;
		        }

		        if (_cachedhitInfo[j].collider.gameObject.layer == PhysicsDefines.TwoWayPassableLayer)
		        {
			        // A two-way hit ends the preview unless the collider is tagged Stairs and the
			        // projectile does not collide with stairs.
			        if((includeStairs || _cachedhitInfo[j].collider.gameObject.tag != "Stairs"))
			        {
				        _trajectory.Add(_cachedhitInfo[j].point);
				        return _trajectory;
			        }
		        }
	        }
            previous = result;
            _trajectory.Add(result);
        }
        return _trajectory;
    }

	/// <summary>
	/// Solves the launch angle for a given speed to hit a point. Example: v 10, g 9.81, target
	/// (5,0) gives a root of about 87.14 and an angle of about 14.7 degrees, whose range
	/// 100·sin(29.4°)/9.81 is about 5.
	/// </summary>
	Vector2 GetLaunchAngle(Vector3 from, Vector3 to, float speed)
	{
		float x = to.x - from.x;
		float y = to.y - from.y;
		float v = speed;
		float g = -Physics2D.gravity.y;
		float rangeCalc = ((v * v * v * v) - g * ((g * (x * x)) + (2f * y * (v * v))));
		// Out of reach at this speed, the root is clamped to zero, which yields atan(v²/(g·x))
		// instead of a real solution.
		if (rangeCalc < 0)
		{
			rangeCalc = 0f;
		}
		// The minus root picks the lower, flatter of the two angles that reach the target.
		float angle = Mathf.Atan(((v * v) - Mathf.Sqrt(rangeCalc)) / (g * x));

		// For targets on the left the angle comes out negative; multiplying by the sign flips both
		// components into a vector pointing left and up.
		return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Mathf.Sign(x);
	}

	/// <summary>
	/// Returns speed times the unit aim direction, where v² = g·x²·(1 + tan²) / (2·(x·tan − y)).
	/// Example: 45° aim and a target 4 units right at the same height give v² = 9.81·16·2 / 8 ≈
	/// 39.2, so v ≈ 6.26.
	/// </summary>
	private Vector2 GetRequiredForceAtAngle(Vector2 dir, Vector2 from, Vector2 to)
	{
		// This formula is derived from the simplification of the initial velocity terms from the pair of horizontal velocity 
		// and vertical position equations with kinematic solution
		float g = -Physics2D.gravity.y;
		float x = to.x - from.x;
		float y = to.y - from.y;

		if (Mathf.Sign(dir.x) != Mathf.Sign(x))
		{
			DebugLogError($"We attempted to throw a projectile in a direction we are not aiming in! this should never happen");
			// With a target behind the aim, the horizontal distance becomes one unit in the aim's
			// direction.
			x = Mathf.Sign(dir.x);
		}
		
		dir = dir.normalized;
		DebugLog($"Physicsprojectile fixed angle firing over distance {to - from} with direction {dir}");
		
		// Clamp the y value to be within 45 degrees of the point/surface to fire over
		float maxYValue = (dir.y * x) / dir.x - 1.0f;
		
		// The clamp keeps x·tan − y at least 1, which keeps the target at least a unit below the
		// straight aim line and the denominator at least 2g.
		if (maxYValue < y)
		{
			DebugLog($"Clamping the Y distance to " + maxYValue);
			y = maxYValue;
		}
		
		
		float tanSquared = ( dir.y /  dir.x) * ( dir.y /  dir.x);
		float numerator = (g * g) * (x * x) * tanSquared + g * g * x * x;
		// The Epsilon floor still guards the denominator against zero or negative values, e.g.
		// when gravity is zero.
		float denominator = Mathf.Max(Mathf.Epsilon, -2 * y * g + (2 * g * x * ( dir.y /  dir.x)));
		
		return Mathf.Sqrt(numerator/denominator) * dir;
	}

	/// <summary>
	/// Static, so all instances share one 16-entry buffer for RaycastNonAlloc.
	/// </summary>
	protected static RaycastHit2D[] _cachedhitInfo = new RaycastHit2D[16];
}

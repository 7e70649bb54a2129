/*
 * Moves a Rigidbody2D kinematically, by casting its collider rather than letting the physics
 * solver move it. On each authority fixed step, FixedUpdateAuthority first takes the displacement
 * of any platform being ridden, then any root motion, then applies gravity, friction and the
 * target fixed velocity to _velocity. It splits the resulting move into a horizontal part along
 * the ground and a vertical part, and passes each through Movement, which casts, picks the nearest
 * blocking hit and clamps or slides the move. Grounded, Walled and Ceilinged come out of those
 * casts. A change in grounding goes to every client as a buffered RPC, while wall and ceiling hits
 * bounce the velocity and raise events. Colliders on the two-way passable layer, including ones
 * tagged "Stairs", are cast and filtered separately so they can be passed through from below.
 * PhysicsModifiers, one per source object, are summed into the gravity scale, friction override
 * and fixed velocity used by the step.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Stopwatch = System.Diagnostics.Stopwatch;
using Photon.Pun;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
public class PhysicsComponent : ZENMERENTransformView {
	// Minimum ground normal to allow grounding
	public const float MIN_GROUND_NORMAL_Y = 0.65f;
	// Vertical movement factor when moving downwards while on
	// the ground, this is to ensure we stick to the ground on
	// slopes instead of stopping
	protected const float GROUNDED_VERTICAL_MOVE_AMPLIFIER = 4f;
	protected const float MIN_MOVE_DISTANCE = 0.001f;

	/// <summary>
	/// Gap kept between the collider and any surface: every cast reaches this far past the move,
	/// and every clamp stops this far short of the hit, so a hit at 0.3 allows a move of 0.25.
	/// </summary>
	public const float SHELL_RADIUS = 0.05f;

	/// <summary>
	/// Longest downward trace GetPositionOnFloor makes; a floor further away than this gives back
	/// the current position.
	/// </summary>
	public const float MAX_FLOOR_TRACE_DISTANCE = 50.0f;

	[Header("FX")]
	public FXDescription OnLandFX;

	public FXDescription OnCeilingedFX;
	public FXDescription OnWalledFX;

	[Header("Debug")]
	public bool DrawDebug;

	[Header("Physics settings")]
	[Tooltip("Does this object currently collide with twoway passable objects")]
	[SerializeField]
	protected bool _collideWithTwoWayPassable = true;

	[SerializeField]
	protected bool _collideWithStairs = true;

	[Tooltip("The default amount of friction applied to this object when grounded")]
	public Vector2 GroundFriction = new Vector2(0.50f, 0f);

	[Tooltip("The default amount of friction applied to this object when not grounded")]
	public Vector2 AirFriction = new Vector2(0.05f, 0f);

	[Tooltip("The amount of force lost by the entity on bounce")]
	public Vector2 Bounciness = Vector2.zero;

	/// <summary>
	/// Reset to up before every vertical cast and set again only by a vertical hit whose |normal.y|
	/// exceeds MIN_GROUND_NORMAL_Y; the next step's horizontal move runs along its perpendicular.
	/// </summary>
	public Vector2 GroundNormal { get; private set; } = Vector2.up;

	[Header("Events")]
	public OnFallingEvent OnFalling;
	public OnCollideWithEnvironment OnHitWall;
	public OnCollideWithEnvironment OnHitCeiling;
	public OnCollideWithEnvironment OnLanded;

	/// <summary>
	/// Per-axis scale of Physics2D.gravity, rebuilt by RebuildPhysicsModifiers as 1 plus each
	/// modifier's offset from 1.
	/// </summary>
	protected Vector2 _gravityModifier = new Vector2(1f, 1f);
	/// <summary>
	/// Used in place of ground or air friction only while _overrideFriction is set; if several
	/// modifiers override, the last one in the list wins.
	/// </summary>
	protected Vector2 _frictionOverride = new Vector2(0f, 0f);

	/// <summary>
	/// Collides with whatever this object's layer collides with in the physics settings.
	/// </summary>
	protected ContactFilter2D _contactFilter;
	/// <summary>
	/// Only the two-way passable layer; used for the separate circle cast and for the overlap
	/// check.
	/// </summary>
	protected ContactFilter2D _twoWayOnlyContactFilter;
	/// <summary>
	/// Union of the two filters above, used when two-way colliders may block.
	/// </summary>
	protected ContactFilter2D _twoWayContactFilter;
	protected bool _overrideFriction;

	/// <summary>
	/// Target speed the step accelerates toward through PhysicsHelper, skipped on steps that have
	/// root motion.
	/// </summary>
	protected Vector2 _additionalFixedVelocity = Vector2.zero;
	/// <summary>
	/// Added straight into the move each step instead of into _velocity, so friction never decays
	/// it.
	/// </summary>
	protected Vector2 _frictionlessFixedVelocity = Vector2.zero;
	/// <summary>
	/// This step's root motion divided by fixedDeltaTime; GetVelocity reports it and SetFreeze
	/// adopts it on unfreeze.
	/// </summary>
	protected Vector2 _rootMotionVelocityBuffer = Vector2.zero;

	protected Collider2D _physicsCollider;

	protected const int HITBUFFERSIZE = 32;

	/// <summary>
	/// Fixed-size buffers: a cast returning more than 32 hits keeps only the first 32.
	/// </summary>
	protected RaycastHit2D[] _hitBufferList = new RaycastHit2D[HITBUFFERSIZE];
	protected RaycastHit2D[] _hitBufferTwoWayList = new RaycastHit2D[HITBUFFERSIZE];

	protected int _hitBufferCount = 0;

	protected int _hitBufferTwoWayCount = 0;

	// Colliders we are currently inside that are considered twoway to ignore when grounding
	protected List<Collider2D> _insideTwoWayColliderBufferList = new List<Collider2D>(16);

	/// <summary>
	/// Last hits of the horizontal and vertical casts; the wall, ceiling and landing events read
	/// their points and normals.
	/// </summary>
	protected RaycastHit2D _horizontalHitBuffer;
	protected RaycastHit2D _verticalHitBuffer;
	protected Collider2D _floorColliderBuffer;
	protected Collider2D _wallColliderBuffer;

	public bool CollideWithTwoWayPassable => _collideWithTwoWayPassable;
	public bool CollideWithStairs => _collideWithStairs;

	protected List<PhysicsModifier> _physicsModifiers = new List<PhysicsModifier>();
	/// <summary>
	/// Platforms stood on during this step, keyed by collider, with the platform position at
	/// contact; swapped with the previous map in ConsumePlatformMovement each step.
	/// </summary>
	protected Dictionary<Collider2D, Vector2> _currentMovingPlatformPositions = new Dictionary<Collider2D, Vector2>();
	protected Dictionary<Collider2D, Vector2> _previousMovingPlatformPositions = new Dictionary<Collider2D, Vector2>();
	protected CapsuleCollider2D _capsuleCollider;

	/// <summary>
	/// Kept as a field because the vertical Movement call reads its x to size the slope-sticking
	/// move.
	/// </summary>
	private Vector2 _horizontalMove;
	private Vector2 _verticalMove;

	/// <summary>
	/// Only draws debug contacts, and not for platforms currently being ridden.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D collision) {
		if (_currentMovingPlatformPositions.ContainsKey(collision.collider)) {
			return;
		}

		if (DrawDebug) {
			foreach (var contact in collision.contacts) {
				DebugDrawer.DrawCross(contact.point, 0.2f, Color.white);
				Debug.DrawLine(contact.point, contact.point + contact.normal * contact.separation, Color.red, 0.5f);
			}
		}
	}

	/// <summary>
	/// Pushes the body along each contact normal until the separation equals SHELL_RADIUS; a
	/// separation of -0.02 shifts it by 0.07 along the normal.
	/// </summary>
	private void OnCollisionStay2D(Collision2D collision) {
		if (!_rb2d) {
			return;
		}

		foreach (var contact in collision.contacts) {
			if (DrawDebug) {
				DebugDrawer.DrawCross(contact.point, 0.2f, Color.white);
				Debug.DrawLine(contact.point, contact.point + contact.normal * contact.separation, Color.red, 0.5f);
			}

			_rb2d.position -= (contact.separation - SHELL_RADIUS) * contact.normal;
		}
	}

	/// <summary>
	/// Picks ground or air friction from the Grounded value left by the previous step, lets an
	/// override replace it, and clamps each axis to 0..1 so one step removes at most the whole
	/// velocity; 0.5 halves x velocity before other forces.
	/// </summary>
	public Vector2 Friction {
		get {
			var finalFriction = Grounded ? GroundFriction : AirFriction;
			if (_overrideFriction) {
				finalFriction = _frictionOverride;
			}

			finalFriction.x = Mathf.Clamp01(finalFriction.x);
			finalFriction.y = Mathf.Clamp01(finalFriction.y);

			return finalFriction;
		}
	}

	public bool Grounded { get; private set; }
	public bool Ceilinged { get; private set; }
	public bool Walled { get; private set; }
	public bool Frozen { get; private set; }

	/// <summary>
	/// A zero-size box at the transform when no collider was found.
	/// </summary>
	public Bounds Bounds => _physicsCollider ? _physicsCollider.bounds : new Bounds(transform.position, Vector2.zero);

	/// <summary>
	/// Read from the collider of the last vertical hit, which may be a ceiling rather than a floor.
	/// </summary>
	public bool OnStairs => _floorColliderBuffer?.gameObject.tag == "Stairs";

	/// <summary>
	/// For a vertical capsule, the world-space offset of the centre of its bottom end circle; size
	/// (1,2), zero offset and unit scale give (0,-0.5) with radius 0.5.
	/// </summary>
	protected Vector2 _capsuleOffset => _capsuleCollider ? _capsuleCollider.offset * transform.localScale - new Vector2(0f, ((_capsuleCollider.size.y - _capsuleCollider.size.x) * 0.5f) * transform.localScale.y) : Vector2.zero;
	protected float _capsuleRadius => _capsuleCollider ? (_capsuleCollider.size.x * transform.localScale.x) * 0.5f : 0f;

	/// <summary>
	/// While frozen, both setters ignore input so only root motion moves the object.
	/// </summary>
	public void SetVelocity(Vector2 velocity) {
		if (Frozen) {
			return;
		}

		_velocity = velocity;
	}

	public void ApplyForce(in Vector2 force) {
		if (Frozen) {
			return;
		}

		_velocity += force;
	}

	/// <summary>
	/// Frozen returns root motion alone; otherwise either adds root motion to _velocity, or
	/// subtracts the force the step would add to reach _additionalFixedVelocity.
	/// </summary>
	public Vector2 GetVelocity(bool includeAdditionalFixedVelocity = true) {
		if (Frozen) {
			return _rootMotionVelocityBuffer;
		}
		else if (includeAdditionalFixedVelocity) {
			return _velocity + _rootMotionVelocityBuffer;
		}

		return _velocity - PhysicsHelper.CalculateForceNeededToReachSpeed(_additionalFixedVelocity, Grounded ? GroundFriction : AirFriction);
	}

	protected ContactFilter2D GetCurrentContactFilter() {

		// Frozen objects, or ones that pass both two-way and stairs, use the plain filter;
		// everything else includes the two-way layer.
		if (Frozen || (!_collideWithTwoWayPassable && !_collideWithStairs)) {
			return _contactFilter;
		}
		else {
			return _twoWayContactFilter;
		}
	}

	public ContactFilter2D GetContactFilter() {
		return _contactFilter;
	}

	/// <summary>
	/// Colliders are cached before the base start runs, and filters are built after it.
	/// </summary>
	protected override void PreStartClient() {
		_physicsCollider = GetComponent<Collider2D>();
		_capsuleCollider = GetComponent<CapsuleCollider2D>();


		base.PreStartClient();

		UpdateLayermasks();
	}

	/// <summary>
	/// Reads the object's layer at call time, so it must be called again after the layer changes.
	/// </summary>
	public void UpdateLayermasks() {
		_contactFilter.useTriggers = false;
		_contactFilter.SetLayerMask(Physics2D.GetLayerCollisionMask(gameObject.layer));

		_twoWayOnlyContactFilter.useTriggers = false;
		_twoWayOnlyContactFilter.SetLayerMask(PhysicsDefines.TwoWayPassableLayerOnlyMask);

		_twoWayContactFilter.useTriggers = false;
		_twoWayContactFilter.SetLayerMask(_contactFilter.layerMask | _twoWayOnlyContactFilter.layerMask);
	}

	protected override void FixedUpdateAuthority() {
		base.FixedUpdateAuthority();

		if (!_rb2d) {
			return;
		}

		// Cleared so the buffers describe only this step's casts.
		_floorColliderBuffer = null;
		_wallColliderBuffer = null;

		var currentPos = _rb2d.position;

		// Platform movement is taken first, so both casts start from the platform-carried
		// position.
		var platformMovement = ConsumePlatformMovement();

		var move = Vector2.zero;
		_rootMotionVelocityBuffer = Vector2.zero;
		// The move starts as the animation's root motion, or zero when there is none.
		var hasRootMotion = HasAnimationComponent && AnimationComponent.ConsumeRootMotion(ref move);
		_rootMotionVelocityBuffer = move / Time.fixedDeltaTime;

		// Frozen objects skip forces entirely and move only by root motion and platforms.
		if (!Frozen) {
			var gravityForce = _gravityModifier * Physics2D.gravity * Time.fixedDeltaTime;

			ApplyForce(gravityForce);

			// Friction scales the velocity that already includes this step's gravity; velocity x 4
			// with friction 0.5 subtracts 2.
			var frictionForce = -_velocity * Friction;
			ApplyForce(frictionForce);

			if (!hasRootMotion) {
				var accelerateToFixedVelocity = PhysicsHelper.CalculateForceNeededToReachSpeed(_additionalFixedVelocity, Grounded ? GroundFriction : AirFriction);

				ApplyForce(accelerateToFixedVelocity);
			}

			// Converts velocities to a displacement for this step; the frictionless velocity never
			// enters _velocity.
			move += (_velocity + _frictionlessFixedVelocity) * Time.fixedDeltaTime;
		}

		// Tangent to the ground: normal (0.6,0.8) gives (0.8,-0.6), so moving right follows the
		// slope down; flat ground gives (1,0), and the x sign flips while ceilinged.
		var normal = new Vector2(GroundNormal.y, Ceilinged ? GroundNormal.x : -GroundNormal.x);

		_horizontalMove = normal * move.x;
		_verticalMove = Vector2.up * move.y;

		var wasGrounded = Grounded;
		var wasWalled = Walled;
		var wasCeilinged = Ceilinged;
		var adjustedMove = Vector2.zero;
		var finalMove = Vector2.zero;

		// The body is moved temporarily because the casts start from the rigidbody's current
		// position.
		_rb2d.position = currentPos + platformMovement;

		Movement(_horizontalMove, false, ref _horizontalHitBuffer, out adjustedMove);

		// The vertical cast starts where the horizontal move ended.
		_rb2d.position = currentPos + platformMovement + adjustedMove;

		finalMove = adjustedMove;

		Movement(_verticalMove, true, ref _verticalHitBuffer, out adjustedMove);

		// Restored before MovePosition so the body travels from its real position to the final
		// one.
		_rb2d.position = currentPos;

		finalMove += adjustedMove + platformMovement;

		_rb2d.MovePosition(currentPos + finalMove);

		// Grounded has already been set locally by Movement; the buffered RPC repeats it on every
		// client. On landing, y velocity is reflected and scaled by Bounciness.y, so zero
		// bounciness stops it.
		if (wasGrounded != Grounded) {
			if (Grounded) {
				RPCBuffered(nameof(RPCSetGrounded), true, _verticalHitBuffer.normal, _velocity, _verticalHitBuffer.point);

				_velocity.y = -_velocity.y * Bounciness.y;
			}
			else {
				RPCBuffered(nameof(RPCSetGrounded), false, _verticalHitBuffer.normal, _velocity, (Vector2)transform.position);
			}
		}
		else if (Grounded && wasGrounded) {
			// While staying on the ground, vertical speed is cleared each step so gravity does not
			// build up.
			_velocity.y = 0f;
		}

		// The bounce applies on every walled step, while FX and the event fire only on the first.
		if (Walled) {
			_velocity.x = -_velocity.x * Bounciness.x;

			if (!wasWalled) {
				if (OnWalledFX != null && OnWalledFX.HasContent()) {
					OnWalledFX.SpawnFX(_horizontalHitBuffer.point, Quaternion.LookRotation(Vector3.forward, _horizontalHitBuffer.normal));
				}

				OnHitWall?.Invoke(_wallColliderBuffer, _horizontalHitBuffer.normal, _velocity, _horizontalHitBuffer.point);
			}
		}

		if (Ceilinged) {
			_velocity.y = -_velocity.y * Bounciness.y;

			if (!wasCeilinged) {
				if (OnCeilingedFX != null && OnCeilingedFX.HasContent()) {
					OnCeilingedFX.SpawnFX(_verticalHitBuffer.point, Quaternion.LookRotation(Vector3.forward, _verticalHitBuffer.normal));
				}
				OnHitCeiling?.Invoke(_floorColliderBuffer, _verticalHitBuffer.normal, _velocity, _verticalHitBuffer.point);
			}
		}

		// Uses the start position; the list tells the next step's casts which two-way colliders
		// were already overlapped.
		RefreshTwoWayColliders(currentPos);
	}

	[PunRPC]
	private void RPCSetGrounded(bool grounded, Vector2 collisionNormal, Vector2 velocity, Vector2 pos) {
		Grounded = grounded;

		if(grounded) {
			OnLandFX?.SpawnFX(pos, Quaternion.LookRotation(Vector3.forward, collisionNormal));
			OnLanded?.Invoke(_floorColliderBuffer, collisionNormal, velocity, pos);
		}
		else {
			OnFalling?.Invoke();
		}
	}

	/// <summary>
	/// For each platform recorded last step, adds how far it moved since recording and stores its
	/// new position, e.g. (2,0) to (2.1,0) adds (0.1,0). The sum is cast and shortened at the
	/// nearest blocking hit. Platforms ridden two steps ago but not last step add their last motion
	/// to _velocity. The maps are then swapped and the current one cleared, so Movement must record
	/// platforms again.
	/// </summary>
	private Vector2 ConsumePlatformMovement() {
		var platformMovement = Vector2.zero;
		var movementBuffer = Vector2.zero;

		if (_currentMovingPlatformPositions.Count > 0) {
			// Copied to a list because stored positions are rewritten inside the loop.
			foreach (var currentMovingPlatform in _currentMovingPlatformPositions.Keys.ToList()) {
				if (currentMovingPlatform == null) {
					continue;
				}

				if (currentMovingPlatform.attachedRigidbody) {
					platformMovement += currentMovingPlatform.attachedRigidbody.position - _currentMovingPlatformPositions[currentMovingPlatform];
					_currentMovingPlatformPositions[currentMovingPlatform] = currentMovingPlatform.attachedRigidbody.position;
				}
				else {
					platformMovement += (Vector2)currentMovingPlatform.transform.position - _currentMovingPlatformPositions[currentMovingPlatform];
					_currentMovingPlatformPositions[currentMovingPlatform] = currentMovingPlatform.transform.position;
				}

				// Removing still-ridden platforms leaves in the previous map only the ones just
				// left.
				_previousMovingPlatformPositions.Remove(currentMovingPlatform);
			}

			var movementDistance = platformMovement.magnitude;

			if (_physicsCollider) {
				_hitBufferCount = _physicsCollider.Cast(platformMovement, GetCurrentContactFilter(), _hitBufferList, movementDistance + SHELL_RADIUS);
			}
			else {
				_hitBufferCount = _rb2d.Cast(platformMovement, GetCurrentContactFilter(), _hitBufferList, movementDistance + SHELL_RADIUS);
			}

			for (int i = 0; i < _hitBufferCount; i++) {
				var currentHit = _hitBufferList[i];

				// We don't want to recollide with platforms we're moving with
				if (_currentMovingPlatformPositions.ContainsKey(currentHit.collider)) {
					continue;
				}

				if (!DoWeCollideWithCollider(currentHit.collider)) {
					continue;
				}

				var moveDistance = currentHit.distance - SHELL_RADIUS;
				// Only a positive distance shorter than the current one shortens the move; hits
				// already within the shell are ignored.
				movementDistance = moveDistance < movementDistance && moveDistance > 0f ? moveDistance : movementDistance;
			}

			movementBuffer += (platformMovement.normalized * movementDistance);
		}

		// Sub off the previous movement
		foreach (var previousPlatform in _previousMovingPlatformPositions) {
			if (previousPlatform.Key == null) {
				continue;
			}

			if (previousPlatform.Key.attachedRigidbody) {
				var platformMove = previousPlatform.Key.attachedRigidbody.position - previousPlatform.Value;

				ApplyForce(platformMove);
			}
			else {
				var platformMove = (Vector2)previousPlatform.Key.transform.position - previousPlatform.Value;

				ApplyForce(platformMove);
			}
		}

		// Swapping reuses both dictionaries instead of allocating new ones.
		var swap = _previousMovingPlatformPositions;
		_previousMovingPlatformPositions = _currentMovingPlatformPositions;
		_currentMovingPlatformPositions = swap;
		_currentMovingPlatformPositions.Clear();

		return movementBuffer;
	}

	/// <summary>
	/// Resets the flags for its axis, collects hits, keeps the nearest one that counts, then
	/// clamps, slides or sets Grounded, Ceilinged or Walled from that hit's normal. The result is
	/// the move direction times the clamped distance, plus any push-out from two-way colliders.
	/// </summary>
	private void Movement(Vector2 move, bool yMovement, ref RaycastHit2D closestHit, out Vector2 adjustedMove) {
		adjustedMove = Vector2.zero;

		var distance = move.magnitude;

		if (yMovement) {
			if (Grounded) {
				if (move.y < 0f) {
					// This is pretty hacky
					// https://github.com/Unity-Technologies/PhysicsExamples2D/blob/master/Assets/Scripts/Character/MovingPlatformExample/KinematicCharacter.cs#L70
					// We are currently on the ground and want to move down
					// In this case we want to ensure that we apply the full velocity downwards
					// 90% of the time we only apply velocity/10 away from the ground
					// unless we hit the ground, this is to ensure that we stick to ground
					// on slopes

					distance = Mathf.Max(distance * GROUNDED_VERTICAL_MOVE_AMPLIFIER, Mathf.Abs(_horizontalMove.x) * (1f / 0.65f));

					// Rescales the move to the amplified length in the same direction; dy -0.01
					// with horizontal x 0.1 gives max(0.04, 0.1538) = 0.1538 downward.
					move *= distance / move.magnitude;
				}
			}

			// Set again only by a qualifying hit, so a vertical cast that misses the floor leaves
			// the object ungrounded.
			GroundNormal = Vector2.up;
			Grounded = false;
			Ceilinged = false;
		}
		else {
			Walled = false;
		}

		CollectCollisions(move, distance);

		closestHit = new RaycastHit2D();
		// Any hit is nearer than this, so the first counted hit replaces it.
		closestHit.distance = float.MaxValue;

		var normal = Vector2.zero;

		for (int i = 0; i < _hitBufferCount; i++) {
			var current = _hitBufferList[i];
			normal = current.normal;

			// Frozen entities can collide with anything
			if (!Frozen && (_collideWithTwoWayPassable || _collideWithStairs)) {
				if (current.collider.gameObject.layer == PhysicsDefines.TwoWayPassableLayer) {
					if (!DoWeCollideWithCollider(current.collider)) {
						continue;
					}

					// A distance of zero or less means the cast began overlapping this collider.
					if (current.distance <= 0f) {
						if (_insideTwoWayColliderBufferList.Contains(current.collider)) {
							continue;
						}

						// Gives the separation and normal between the two colliders, which decide
						// whether the overlap blocks.
						var projectionResult = _rb2d.Distance(current.collider);

						if (DrawDebug) {
							DebugDrawer.DrawArrow(projectionResult.pointA, projectionResult.pointB, Color.blue, 0.1f, 1f);
							DebugDrawer.DrawArrow(projectionResult.pointA, projectionResult.pointA + projectionResult.normal, Color.magenta, 0.1f, 1f);
						}

						// Ignore the collider unless it pushes us down and we are not moving along its normal
						if (projectionResult.normal.y > -MIN_GROUND_NORMAL_Y || yMovement && Mathf.Sign(move.y) == Mathf.Sign(normal.y)) {
							continue;
						}

						// Bounce away from object, only when it has a non-static rigidbody
						if(current.rigidbody != null && current.rigidbody.bodyType != RigidbodyType2D.Static) {
							adjustedMove += projectionResult.normal * (projectionResult.distance - SHELL_RADIUS);
						}
					}

					// Ignore the curren collider if it's grounded but goes 2 way
					if (normal.y < MIN_GROUND_NORMAL_Y) {
						continue;
					}
				}
			}

			if (current.distance < closestHit.distance) {
				closestHit = current;
			}
		}

		if (closestHit.collider) {
			normal = closestHit.normal;

			if (yMovement) {
				_floorColliderBuffer = closestHit.collider;

				// Normal (0.6,0.8) counts as floor and sets GroundNormal, and (0,-1) counts as
				// ceiling; (0.8,0.6) is too steep and slides instead.
				if (Mathf.Abs(normal.y) > MIN_GROUND_NORMAL_Y) {
					GroundNormal = normal;
					normal.x = 0f;

					if (normal.y > 0f) {
						Grounded = true;

						// Records the platform's position at contact; the next
						// ConsumePlatformMovement measures its motion from here.
						if (closestHit.collider.attachedRigidbody) {
							_currentMovingPlatformPositions[closestHit.collider] = closestHit.collider.attachedRigidbody.position;
						}
						else {
							_currentMovingPlatformPositions[closestHit.collider] = closestHit.collider.transform.position;
						}
					}
					else {
						Ceilinged = true;
					}

					ClampMoveDistance(ref distance, ref closestHit);
				}
				else {
					SlopeMoveAlongNormal(ref move, normal);
				}
			}
			else {
				_wallColliderBuffer = closestHit.collider;

				// For horizontal moves, a walkable slope is slid along, and only a steeper surface
				// stops the move and sets Walled.
				if (normal.y > MIN_GROUND_NORMAL_Y) {
					SlopeMoveAlongNormal(ref move, normal);
				}
				else {
					ClampMoveDistance(ref distance, ref closestHit);

					Walled = true;
				}
			}
		}

		// When the move is zero, normalized gives zero, so nothing moves.
		adjustedMove += move.normalized * distance;
	}

	/// <summary>
	/// Removes only the part of the move that goes into the surface: move (1,0) on normal
	/// (-0.8,0.6) becomes (0.36,0.48). Movement then keeps its original distance and takes only
	/// this new direction.
	/// </summary>
	private void SlopeMoveAlongNormal(ref Vector2 move, Vector2 normal) {
		var projection = Vector2.Dot(move, normal);

		if (projection < 0f) {
			move -= projection * normal;
		}
	}


	/// <summary>
	/// Return a safe distance to move the Collider type given a direction and distance
	/// </summary>
	/// <param name="distance"></param>
	/// <param name="hit"></param>
	private void ClampMoveDistance(ref float distance, ref RaycastHit2D hit) {
		// Solution to effectively make objects 'slide' around collisions instead of stopping
		var stop = hit.distance - SHELL_RADIUS;

		distance = Mathf.Min(stop, distance);
	}

	/// <summary>
	/// With a capsule, the main cast uses the plain filter, and two-way colliders come from a
	/// separate circle cast at the capsule's bottom circle, appended while the buffer has room.
	/// Frozen objects skip that second cast. Without a capsule, a single cast uses the current
	/// filter.
	/// </summary>
	private void CollectCollisions(Vector2 direction, float distance) {
		// We are using a capsule cast instead of the rigidbody's move, which would
		// check two way colliders, in the case of twoway passables we want to resolve
		// them ourselves as to ignore them
		// If this collider is not the capsule collider, then we simply do the move normally
		if (_capsuleCollider) {
			// First do the physics move
			if (_physicsCollider) {
				_hitBufferCount = _physicsCollider.Cast(
				direction.normalized,
				_contactFilter,
				_hitBufferList,
				distance + SHELL_RADIUS);
			}
			else {
				_hitBufferCount = _rb2d.Cast(
				direction.normalized,
				_contactFilter,
				_hitBufferList,
				distance + SHELL_RADIUS);
			}

			if (!Frozen) {
				if (_collideWithTwoWayPassable || _collideWithStairs) {
					// Cast separately, frozen entities get added to the main raycast no matter what
					_hitBufferTwoWayCount = Physics2D.CircleCastNonAlloc(
						_rb2d.position + _capsuleOffset,
						_capsuleRadius,
						direction.normalized,
						_hitBufferTwoWayList,
						distance + SHELL_RADIUS,
						_twoWayOnlyContactFilter.layerMask
						);

					for (int i = 0; i < _hitBufferTwoWayCount; i++) {
						
						var hitBuffer = _hitBufferTwoWayList[i];

						if (DoWeCollideWithCollider(hitBuffer.collider)) {
							// Checked before and after each append so the combined count never
							// passes HITBUFFERSIZE.
							if (HITBUFFERSIZE <= _hitBufferCount)
								break;

							_hitBufferList[_hitBufferCount] = hitBuffer;
							++_hitBufferCount;

							if (DrawDebug) {
								DebugDrawer.DrawArrow(hitBuffer.point, hitBuffer.point + hitBuffer.normal * 2f, Color.green, 0.1f, 0f);
							}

							if (HITBUFFERSIZE <= _hitBufferCount)
								break;
						}
					}

					if (DrawDebug) {
						DebugDrawer.DrawEllipse(_rb2d.position + _capsuleOffset, _capsuleRadius, _capsuleRadius, 16, Color.red, 0f);
						DebugDrawer.DrawEllipse(_rb2d.position + _capsuleOffset + direction.normalized * distance, _capsuleRadius, _capsuleRadius, 16, Color.green, 0f);
					}
				}
			}
		}
		else {
			// Dont know which contact filter to use
			if (_physicsCollider) {
				_hitBufferCount = _physicsCollider.Cast(
					direction,
					GetCurrentContactFilter(),
					_hitBufferList,
					distance + SHELL_RADIUS);
			}
			else {
				_hitBufferCount = _rb2d.Cast(
					direction,
					GetCurrentContactFilter(),
					_hitBufferList,
					distance + SHELL_RADIUS);
			}
		}
	}

	/// <summary>
	/// Fills the list with two-way colliders overlapping the bottom circle, or the whole body
	/// without a capsule; Movement and GetPositionOnFloor skip these next step.
	/// </summary>
	private void RefreshTwoWayColliders(Vector2 position) {
		_insideTwoWayColliderBufferList.Clear();

		if (_capsuleCollider) {
			Physics2D.OverlapCircle(position + _capsuleOffset, _capsuleRadius, _twoWayOnlyContactFilter, _insideTwoWayColliderBufferList);
		}
		else {
			_rb2d?.OverlapCollider(_twoWayOnlyContactFilter, _insideTwoWayColliderBufferList);
		}
	}

	/// <summary>
	/// Additive, so each call should be matched by ReduceFrictionlessSpeed with the same value.
	/// </summary>
	public void AddFrictionlessSpeed(Vector2 speedModifier) {
		_frictionlessFixedVelocity += speedModifier;
	}

	public void ReduceFrictionlessSpeed(Vector2 speedModifier) {
		_frictionlessFixedVelocity -= speedModifier;
	}

	/// <summary>
	/// Returns null and warns for a null source. A modifier is still returned when the source
	/// already has one, even though it is not added.
	/// </summary>
	public PhysicsModifier AddPhysicsModifier(Object Source, Vector2 frictionMod, Vector2 gravityMod, Vector2 fixedAdditionalVelocityMod, bool overrideFriction) {
		if (Source == null) {
			LogWarningVerbose("Added a physics modifier without a source", true);
			return null;
		}

		var modifier = new PhysicsModifier(Source, frictionMod, gravityMod, fixedAdditionalVelocityMod, overrideFriction);
		AddPhysicsModifier(modifier);

		return modifier;
	}

	public void AddPhysicsModifier(PhysicsModifier physicsModifier) {
		// At most one modifier per source object; later ones for the same source are ignored.
		if (physicsModifier == null || physicsModifier.Source == null || _physicsModifiers.Any(x => x.Source == physicsModifier.Source)) {
			return;
		}

		_physicsModifiers.Add(physicsModifier);
		RebuildPhysicsModifiers();
	}

	/// <summary>
	/// Rebuilds only when at least one modifier with this source was removed.
	/// </summary>
	public void RemovePhysicsModifier(Object Source) {
		if (_physicsModifiers.RemoveAll(pm => {
			if (pm.Source == Source) {
				return true;
			}
			return false;
		}) <= 0) {
			return;
		}

		RebuildPhysicsModifiers();
	}

	/// <summary>
	/// Gravity scales combine by summing offsets from 1: y scales 0.5 and 2 give 1 - 0.5 + 1 = 1.5.
	/// Fixed velocities add up, and the last overriding modifier sets friction.
	/// </summary>
	public void RebuildPhysicsModifiers() {
		_frictionOverride = Vector2.zero;
		_overrideFriction = false;
		_gravityModifier = new Vector2(1f, 1f);
		_additionalFixedVelocity = Vector2.zero;

		for (int i = 0, l = _physicsModifiers.Count; i < l; ++i) {
			if (_physicsModifiers[i].OverrideFriction) {
				_overrideFriction = true;
				_frictionOverride = _physicsModifiers[i].FrictionOverride;
			}
			_gravityModifier += _physicsModifiers[i].GravityModifier - Vector2.one;
			_additionalFixedVelocity += _physicsModifiers[i].FixedAdditionalVelocity;
		}
	}

	public void SetTwoWayCollision(bool collideWithTwoway) {
		_collideWithTwoWayPassable = collideWithTwoway;
	}

	public void SetTwoWayCollision(bool collideWithTwoWay, bool collideWithStairs) {
		_collideWithTwoWayPassable = collideWithTwoWay;
		_collideWithStairs = collideWithStairs;
	}

	/// <summary>
	/// Null gives false. On the two-way layer, a "Stairs" tag follows the stairs flag and anything
	/// else the two-way flag. Projectile layers never block, and all other layers do.
	/// </summary>
	protected bool DoWeCollideWithCollider(Collider2D collider) {
		if (collider == null) {
			return false;
		}

		// If the layer is our two way passable layer, we check other factors like
		// whether it is a stair
		if (collider.gameObject.layer == PhysicsDefines.TwoWayPassableLayer) {
			if(collider.gameObject.tag == "Stairs") {
				return _collideWithStairs;
			}
			else {
				return _collideWithTwoWayPassable;
			}
		}
		// Ignore projectile layers
		else {
			if (PhysicsDefines.IsProjectileLayer(collider.gameObject.layer)) {
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Clears the buffered grounding RPC so later joiners do not replay it; ResetForReuse calls
	/// this too.
	/// </summary>
	protected void OnDestroy() {
		ClearBufferedRPC(nameof(RPCSetGrounded));
	}
	
	/// <summary>
	/// Applied only where IsLocal holds; otherwise RPCSetFreeze is sent through Command. Unfreezing
	/// adopts the root-motion velocity so motion carries on smoothly.
	/// </summary>
	public void SetFreeze(bool freeze) {
		if (IsLocal) {
			// If we are unfreezing, reset our velocity to the fixed velocity,
			// to account for any root motion that was applied while freezing
			if (!freeze && Frozen) {
				_velocity = _rootMotionVelocityBuffer;
			}

			Frozen = freeze;
		}
		else {
			Command(nameof(RPCSetFreeze),freeze);
		}
	}

	[PunRPC]
	private void RPCSetFreeze(bool freeze) {
		SetFreeze(freeze);
	}

	public Collider2D GetFloorCollider() {
		return _floorColliderBuffer;
	}

	/// <summary>
	/// Grounded returns the transform position. Otherwise it casts down up to 50 units with the
	/// union filter and uses the first hit, in buffer order, that has a positive distance and is
	/// not already overlapped, stopping SHELL_RADIUS short of it.
	/// </summary>
	public Vector2 GetPositionOnFloor() {
		if (Grounded) {
			return transform.position;
		}

		if (_physicsCollider) {
			_hitBufferCount = _physicsCollider.Cast(
		Vector2.down,
		_twoWayContactFilter,
		_hitBufferList,
		MAX_FLOOR_TRACE_DISTANCE);
		}
		else {
			_hitBufferCount = _rb2d.Cast(
			Vector2.down,
			_twoWayContactFilter,
			_hitBufferList,
			MAX_FLOOR_TRACE_DISTANCE);
		}

		for (int i = 0; i < _hitBufferCount; i++) {
			var current = _hitBufferList[i];

			// Don't bloody snap onto a twoway we're already inside...
			if (current.distance <= 0f || _insideTwoWayColliderBufferList.Contains(current.collider)) {
				continue;
			}

			return (Vector2)transform.position + (Vector2.down * (current.distance - SHELL_RADIUS));
		}

		return transform.position;
	}

	/// <summary>
	/// An empty array is replaced through the ref with a new 8-entry array. This cast uses the
	/// capsule collider and the given mask, with no shell added.
	/// </summary>
	public int CastCollider(Vector2 direction, float distance, LayerMask layerMask, ref RaycastHit2D[] hits) {
		if (hits.Length == 0) {
			LogWarningVerbose("Attempted to cast collider without a properly sized array", true);
			hits = new RaycastHit2D[8];
		}

		var contactFilter = new ContactFilter2D();
		contactFilter.SetLayerMask(layerMask);

		return _capsuleCollider.Cast(
			direction,
			contactFilter,
			hits,
			distance
			);
	}

	public delegate void OnFallingEvent();

	/// <summary>
	/// Receives the hit collider, the surface normal, the velocity at the time and the contact
	/// point.
	/// </summary>
	public delegate void OnCollideWithEnvironment(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos);


	/// <summary>
	/// Prepares a pooled object for reuse: clears the buffered RPC, events, contact state,
	/// modifiers and platform maps. Serialized settings such as friction and the two-way flags are
	/// kept.
	/// </summary>
	public override void ResetForReuse() {
		base.ResetForReuse();

		OnDestroy();

		// Reset Events
		OnFalling = null;
		OnHitWall = null;
		OnHitCeiling = null;
		OnLanded = null;

		// Reset vars
		Grounded = false;
		Ceilinged = false;
		Walled = false;
		Frozen = false;

		GroundNormal = Vector2.up;

		_gravityModifier = new Vector2(1f, 1f);
		_overrideFriction = false;
		_frictionOverride = new Vector2(0f, 0f);

		_additionalFixedVelocity = Vector2.zero;
		_frictionlessFixedVelocity = Vector2.zero;
		_rootMotionVelocityBuffer = Vector2.zero;

		_hitBufferCount = 0;
		_hitBufferTwoWayCount = 0;

		_insideTwoWayColliderBufferList.Clear();

		_horizontalHitBuffer = new RaycastHit2D();
		_verticalHitBuffer = new RaycastHit2D();

		_floorColliderBuffer = null;
		_wallColliderBuffer = null;

		_physicsModifiers = new List<PhysicsModifier>();

		_currentMovingPlatformPositions = new Dictionary<Collider2D, Vector2>();
		_previousMovingPlatformPositions = new Dictionary<Collider2D, Vector2>();
	}
}

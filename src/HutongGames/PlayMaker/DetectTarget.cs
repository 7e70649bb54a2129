/*
 * Scans every entity of the chosen team for the nearest one the owner can see and stores its
 * position and object. It then sends events for visibility, melee or ranged reach, inner or
 * out-of-range status and lack of free space. Sight comes from the owner's unobstructed body-part
 * hits, or, with CanSeeThroughWalls, from plain distance to a blocked target. IsWithinAttackRange
 * decides reach by testing the closest body part against an inner and an outer ellipse for each
 * attack type. When run every frame, the scan is throttled and paused while airborne.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will check for ranged, melee and general vision of a player entity <see cref="CoreEntity"/> and execute all events that are not null based on the result.
	/// </summary>
	[ActionCategory((ActionCategory)16)]
	public class DetectTarget : AbstractEntityAction<AimingComponent>
	{
		public const float DETECTION_INTERVAL = 0.5f;

		[ActionSection("Detection Settings")]
		public FsmInt WeaponSlot = 0;

		[ObjectType(typeof(EntityTeam))]
		public FsmEnum TargetTeam = EntityTeam.ET_TEAM_1_Players;

		public FsmBool UseCurrentFacingDirection = false;

		[TooltipAttribute("The target position will be saved to this var")]
		public FsmVector2 StorePositionResult;

		[TooltipAttribute("The gameObject of the target player will be saved to this var")]
		public FsmGameObject StoreGameObjectResult;

		[TooltipAttribute("This setting has been deprecated and the interval is now defined on global terms")]
		public float DetectionInterval = 0.5f;

		public FsmBool OverridePosition;

		[HideIf("ShowOverrideField")]
		public FsmVector2 PositionOverride;

		public FsmBool AccountForFreeSpace = true;

		[ActionSection("Vision")]
		public FsmFloat VisionDistance = 20f;

		public FsmBool ForceOnScreen = true;

		[ActionSection("Events")]
		[TooltipAttribute("The event that will be sent once we can see a target")]
		[TitleAttribute("Target Is Visible Event")]
		public FsmEvent PlayerIsVisibleEvent;

		[TooltipAttribute("The event that will be sent once we can hit a target (ranged)")]
		[TitleAttribute("Target Is Hittable Ranged Event")]
		public FsmEvent PlayerIsHittableRangedEvent;

		[TooltipAttribute("The event that will be sent once we can hit a target (melee)")]
		[TitleAttribute("Target Is Hittable Melee Event")]
		public FsmEvent PlayerIsHittableMeleeEvent;

		[TooltipAttribute("The event that will be sent once we can hit a target (melee && ranged)")]
		[TitleAttribute("Target Is Hittable (Both) Event")]
		public FsmEvent PlayerIsHittableEvent;

		[TooltipAttribute("The event that will be sent once we can hit a target (melee || ranged) but have no free space within range")]
		public FsmEvent NoFreeOffensiveSpot;

		[TitleAttribute("Target Is Not Visible Event")]
		public FsmEvent PlayerIsNotVisibleEvent;

		[TitleAttribute("Target is out of outer range Event")]
		public FsmEvent PlayerIsNotHittableEvent;

		[TitleAttribute("Target is inside inner range Event")]
		public FsmEvent TargetIsInInnerRangeEvent;

		[TooltipAttribute("enabling this will call this action every frame")]
		public bool EveryFrame;

		[TooltipAttribute("set vision through walls")]
		public bool CanSeeThroughWalls;

		[ActionSection("Debug")]
		public FsmBool Verbose;

		/// <summary>
		/// Each range holds inner in x and outer in y. Horizontal ranges give an ellipse's
		/// half-width; Up or Down gives its half-height, chosen by whether the target is above or
		/// below.
		/// </summary>
		[ActionSection("Ranges")]
		public FsmVector2_Ext RangedHittableRange_Horizontal;

		public FsmVector2_Ext RangedHittableRange_Up;

		public FsmVector2_Ext RangedHittableRange_Down;

		public FsmVector2_Ext MeleeHittableRange_Horizontal;

		public FsmVector2_Ext MeleeHittableRange_Up;

		public FsmVector2_Ext MeleeHittableRange_Down;

		/// <summary>
		/// Time.time of the last scan that got past the throttle.
		/// </summary>
		protected float _lastDetectionCheckTimestamp;

		protected override void OnValidatedEnter()
		{
			FindTarget();
			if (!EveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			FindTarget();
		}

		private void FindTarget()
		{
			// An owner without a physics component counts as grounded.
			bool isGrounded = !_component.HasPhysicsComponent || (_component.HasPhysicsComponent && _component.PhysicsComponent.Grounded);
			// Only every-frame runs are throttled, so the scan on enter always runs. Example:
			// after a scan at 3.2 s, updates skip until Time.time passes 3.7 s.
			if (EveryFrame && (_lastDetectionCheckTimestamp + 0.5f > Time.time || !isGrounded))
			{
				return;
			}
			_lastDetectionCheckTimestamp = Time.time;
			// A value of -1 marks that no target has been picked yet.
			float closestDistance = -1f;
			bool targetVisible = false;
			bool targetOutOfRange = false;
			bool targetInInnerRange = false;
			bool rangedHittable = false;
			bool meleeHittable = false;
			bool visionBlocked = false;
			// Sight is tested from the override or the owner's transform, while
			// IsWithinAttackRange measures from the component's sense position.
			Vector2 sensePosition = (OverridePosition.Value ? PositionOverride.Value : ((Vector2)_component.transform.position));
			// With AccountForFreeSpace on, an owner without a grid transform never has free space.
			bool hasFreeSpace = !AccountForFreeSpace.Value || (_component.HasGridTransform && _component.GridTransform.StandingOnFreeSpace());
			foreach (CoreEntity target in CoreEntity.All[(EntityTeam)TargetTeam.Value])
			{
				BodyHitsStruct unobstructedBodyPartHits = _component.GetUnobstructedBodyPartHits(target.HealthComponent, sensePosition);
				if (unobstructedBodyPartHits.HasHit)
				{
					// A clear-sight target is taken if it lies on the facing side (when
					// UseCurrentFacingDirection is set), is within VisionDistance, and is nearer
					// than the current pick, whether that pick was clear or seen through a wall.
					if ((!UseCurrentFacingDirection.Value || (target.transform.position.x < _component.transform.position.x && _component.FacingDirection < 0f) || (target.transform.position.x > _component.transform.position.x && _component.FacingDirection > 0f)) && unobstructedBodyPartHits.IsCloserThan(VisionDistance.Value) && (!targetVisible || (targetVisible && unobstructedBodyPartHits.IsCloserThan(closestDistance))))
					{
						targetVisible = true;
						visionBlocked = false;
						closestDistance = unobstructedBodyPartHits.GetClosestDistance();
						StorePositionResult.Value = (target.HasAimingComponent ? target.AimingComponent.SensePosition : ((Vector2)target.transform.position));
						StoreGameObjectResult.Value = target.gameObject;
						if (unobstructedBodyPartHits.HasHit)
						{
							IsWithinAttackRange(out rangedHittable, out meleeHittable, out targetInInnerRange, out targetOutOfRange, unobstructedBodyPartHits);
						}
						else
						{
							meleeHittable = false;
						}
					}
				}
				else
				{
					if (!CanSeeThroughWalls)
					{
						continue;
					}
					float sqrDistance = Vector2.SqrMagnitude((Vector2)target.transform.position - sensePosition);
					float sqrClosestDistance = closestDistance * closestDistance;
					// A through-wall candidate never replaces a clear-sight pick. It replaces
					// another through-wall pick only when nearer, by distance to its transform,
					// and it skips the facing and VisionDistance checks.
					if (targetVisible && !visionBlocked)
					{
						continue;
					}
					// A negative closestDistance means nothing has been picked, so the first such
					// candidate is taken.
					if (!(sqrClosestDistance > sqrDistance) && !(closestDistance < 0f))
					{
						continue;
					}
					targetVisible = true;
					visionBlocked = true;
					closestDistance = Mathf.Sqrt(sqrDistance);
					StorePositionResult.Value = (target.HasAimingComponent ? target.AimingComponent.SensePosition : ((Vector2)target.transform.position));
					StoreGameObjectResult.Value = target.gameObject;
					if (unobstructedBodyPartHits.HasHit)
					{
						IsWithinAttackRange(out rangedHittable, out meleeHittable, out targetInInnerRange, out targetOutOfRange, unobstructedBodyPartHits);
					}
					else
					{
						meleeHittable = false;
					}
				}
			}
			// Hittable events need free space and, with ForceOnScreen, the owner on screen; the
			// events further down do not depend on this.
			if (hasFreeSpace)
			{
				if (!ForceOnScreen.Value || (ForceOnScreen.Value && _component.CoreEntity.IsVisible))
				{
					if (rangedHittable && meleeHittable)
					{
						if (PlayerIsHittableEvent != null)
						{
							LogVerbose("Target Is Hittable");
						}
						Fsm.Event(PlayerIsHittableEvent);
					}
					else if (meleeHittable && !rangedHittable)
					{
						if (PlayerIsHittableMeleeEvent != null)
						{
							LogVerbose("Target Is Hittable with Melee");
						}
						Fsm.Event(PlayerIsHittableMeleeEvent);
					}
					else if (rangedHittable && !meleeHittable)
					{
						if (PlayerIsHittableRangedEvent != null)
						{
							LogVerbose("Target Is Hittable with Range");
						}
						Fsm.Event(PlayerIsHittableRangedEvent);
					}
				}
			}
			// With no reach, the inner-range event fires when the target sits inside the ranged
			// inner ellipse. The not-hittable event fires when the target is beyond the ranged
			// outer ellipse or nothing was seen. Both can fire in one scan.
			if (!meleeHittable && !rangedHittable)
			{
				if (PlayerIsNotHittableEvent != null)
				{
					LogVerbose("Target is not Hittable");
				}
				if (targetInInnerRange)
				{
					Fsm.Event(TargetIsInInnerRangeEvent);
				}
				if (targetOutOfRange || !targetVisible)
				{
					Fsm.Event(PlayerIsNotHittableEvent);
				}
			}
			else if (!hasFreeSpace && targetVisible)
			{
				// Reached only when some attack could hit but the owner lacks free space.
				if (NoFreeOffensiveSpot != null)
				{
					LogVerbose("Can't find offensive position");
				}
				Fsm.Event(NoFreeOffensiveSpot);
			}
			// The visible or not-visible event is sent on every scan, after any events above.
			if (targetVisible)
			{
				if (PlayerIsVisibleEvent != null)
				{
					LogVerbose("Target is visible");
				}
				Fsm.Event(PlayerIsVisibleEvent);
			}
			else
			{
				if (PlayerIsNotVisibleEvent != null)
				{
					LogVerbose("Target is not visible");
				}
				Fsm.Event(PlayerIsNotVisibleEvent);
			}
		}

		/// <summary>
		/// Read by the HideIf attribute on PositionOverride: it returns true, hiding the field,
		/// while OverridePosition is off.
		/// </summary>
		public bool ShowOverrideField()
		{
			return !OverridePosition.Value;
		}

		/// <summary>
		/// Ellipse test: a point is inside when (x/a)^2 + (y/b)^2 &lt;= 1. Example: offset (6, 2),
		/// horizontal range (3, 10), up range (1, 5). The outer test gives 0.36 + 0.16 = 0.52, so
		/// the point is inside; the inner test gives 4 + 4 = 8, so it is outside; ranged is
		/// therefore true. The inner and out-of-range outputs come from the ranged ranges only.
		/// </summary>
		public void IsWithinAttackRange(out bool ranged, out bool melee, out bool targetWithinInnerRange, out bool targetOutOfRange, BodyHitsStruct bodyHits)
		{
			HealthComponentProxy closestProxy = bodyHits.GetClosestProxy();
			Vector2 offset = new Vector2(closestProxy.AutoAimPosition.x - _component.SensePosition.x, closestProxy.AutoAimPosition.y - _component.SensePosition.y);
			// The target's vertical side relative to the sense position picks the Down or Up
			// range.
			bool targetBelow = closestProxy.AutoAimPosition.y - _component.SensePosition.y < 0f;
			Vector2 horizontalRange = RangedHittableRange_Horizontal.Value;
			Vector2 verticalRange = (targetBelow ? RangedHittableRange_Down.Value : RangedHittableRange_Up.Value);
			bool withinOuterRange = offset.x * offset.x / (horizontalRange.y * horizontalRange.y) + offset.y * offset.y / (verticalRange.y * verticalRange.y) <= 1f;
			targetOutOfRange = !withinOuterRange;
			targetWithinInnerRange = offset.x * offset.x / (horizontalRange.x * horizontalRange.x) + offset.y * offset.y / (verticalRange.x * verticalRange.x) <= 1f;
			ranged = withinOuterRange && !targetWithinInnerRange;
			// Melee reuses the same offset with its own inner and outer ellipses; the target must
			// be inside the outer one and outside the inner one.
			horizontalRange = MeleeHittableRange_Horizontal.Value;
			verticalRange = (targetBelow ? MeleeHittableRange_Down.Value : MeleeHittableRange_Up.Value);
			withinOuterRange = offset.x * offset.x / (horizontalRange.y * horizontalRange.y) + offset.y * offset.y / (verticalRange.y * verticalRange.y) <= 1f;
			bool withinInnerRange = offset.x * offset.x / (horizontalRange.x * horizontalRange.x) + offset.y * offset.y / (verticalRange.x * verticalRange.x) <= 1f;
			melee = withinOuterRange && !withinInnerRange;
		}

		private void LogVerbose(string message)
		{
		}
	}
}

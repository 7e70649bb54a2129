/*
 * Groups PlayMaker actions that read or change entity components and scene objects: aiming and
 * aim-line display, health and physics queries, positions, range checks, level section bounds,
 * integer remainders, and movement and physics modifiers. Most derive from AbstractEntityAction,
 * using its _component and doing their entry work in OnValidatedEnter; the rest find their target
 * through an FsmOwnerDefault or FsmGameObject. Actions finish on entry unless an every-frame flag,
 * a revert flag or a lasting modifier keeps them active. When they stay active, OnUpdate repeats
 * the work, and OnExit undoes changes where a remove or revert flag asks for it.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory( ActionCategory.Level )]
	public class SetAimAngleAction : AbstractEntityAction<AimingComponent>
	{
		/// <summary>
		/// Angle is in degrees, since it goes to Quaternion.Euler, and its sign is scaled by
		/// FacingDirection.
		/// </summary>
		public FsmFloat Angle = 0;
		public FsmInt WeaponSlot = 0;
		public FsmBool EveryFrame = false;

		protected override void OnValidatedEnter()
		{
			AimAtAngle();

			// With EveryFrame on, the action stays active and OnUpdate aims again each frame.
			if ( !EveryFrame.Value ) {
				Finish();
				return;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			AimAtAngle();
		}

		protected void AimAtAngle()
		{
			// Builds an aim point 10 units from SensePosition along ForwardFacingVector, rotated
			// about z by FacingDirection times Angle; e.g. forward (1,0), facing 1 and Angle 90
			// give SensePosition plus (0,10).
			_component.AimAtTarget(_component.SensePosition + (Vector2)(Quaternion.Euler( 0, 0, _component.FacingDirection * Angle.Value ) * (Vector3)_component.ForwardFacingVector * 10), WeaponSlot.Value, false);
		}
	}

	/// <summary>
	/// Reports whether the FSM on another object has finished, storing the flag in StoreValue and
	/// firing EventOnFinished or EventOnRunning, once on entry or every frame.
	/// </summary>
	public class FSMFinished : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault GameObject;

		[UIHint( UIHint.FsmName )]
		[Tooltip( "Optional name of FSM on Game Object" )]
		public FsmString FsmName;

		[UIHint( UIHint.Variable )]
		public FsmBool StoreValue;

		public FsmEvent EventOnFinished;

		public FsmEvent EventOnRunning;

		public bool EveryFrame;

		/// <summary>
		/// Remembers the last object and FSM name looked up, so the FSM is searched again only when
		/// one of them changes.
		/// </summary>
		private GameObject _goLastFrame;
		private string _fsmNameLastFrame;
		private PlayMakerFSM _fsm;
		/// <summary>
		/// Starts false and keeps its last value whenever the lookup returns early, so a failed
		/// first lookup sends EventOnRunning.
		/// </summary>
		private bool _isFinished;

		public override void OnEnter()
		{
			base.OnEnter();
			GetIsFSMFinished();

			if ( _isFinished )
				Fsm.Event( EventOnFinished );
			else
				Fsm.Event( EventOnRunning );

			if ( !EveryFrame )
				Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			GetIsFSMFinished();

			if ( _isFinished )
				Fsm.Event( EventOnFinished );
			else
				Fsm.Event( EventOnRunning );
		}

		private void GetIsFSMFinished()
		{
			// Without a StoreValue variable nothing is read, yet the caller still fires an event
			// from the unchanged _isFinished.
			if ( StoreValue == null )
			{
				return;
			}

			var go = Fsm.GetOwnerDefaultTarget( GameObject );
			if ( go == null )
			{
				return;
			}

			if ( go != _goLastFrame || FsmName.Value != _fsmNameLastFrame )
			{
				// try to get the FSM with the declared name (and cache it)
				_goLastFrame = go;
				_fsmNameLastFrame = FsmName.Value;
				_fsm = ActionHelpers.GetGameObjectFsm( go, FsmName.Value );
			}

			if ( _fsm == null )
			{
				return;
			}

			_isFinished = _fsm.Fsm.Finished;

			StoreValue.Value = _isFinished;
		}
	}

	/// <summary>
	/// Writes the PhysicsComponent's floor position into FloorPositionOut once and finishes.
	/// </summary>
	public class GetEntityFloorPositionAction : AbstractEntityAction<PhysicsComponent>
	{
		public FsmVector2 FloorPositionOut;
		protected override void OnValidatedEnter()
		{
			FloorPositionOut.Value = _component.GetPositionOnFloor();
			Finish();
		}
	}

	/// <summary>
	/// Copies health, shield and armor values into FSM variables once and finishes; e.g. current
	/// health 30 of a maximum of 120 gives a normalized 0.25.
	/// </summary>
	[ActionCategory( "Health Component" )]
	public class GetHealthValuesAction : AbstractEntityAction<HealthComponent>
	{
		[ActionSection( "Health" )]
		public FsmFloat CurrentHealth;

		public FsmFloat MaxHealth;
		public FsmFloat CurrentHealthNormalized;

		[ActionSection( "Energy Shield" )]
		public FsmFloat CurrentEnergyShield;

		public FsmFloat MaxEnergyShield;
		public FsmFloat CurrentEnergyShieldNormalized;

		[ActionSection( "Armor" )]
		public FsmFloat CurrentArmor;

		protected override void OnValidatedEnter()
		{
			//HEALTH DATA
			CurrentHealth.Value = _component.CurrentHealth;
			MaxHealth.Value = _component.MaxHealth;
			// These ratios divide by the maximum; a maximum of zero gives a ratio of zero.
			CurrentHealthNormalized.Value = _component.MaxHealth > 0 ? _component.CurrentHealth / _component.MaxHealth : 0f;

			//ENERGY SHIELD
			CurrentEnergyShield.Value = _component.CurrentShieldHealth;
			MaxEnergyShield.Value = _component.MaxShieldHealth;
			CurrentEnergyShieldNormalized.Value = _component.MaxShieldHealth > 0 ? _component.CurrentShieldHealth / _component.MaxShieldHealth : 0f;

			//ARMOR
			CurrentArmor.Value = _component.ArmorValue;
			Finish();
		}
	}

	/// <summary>
	/// Copies the PhysicsComponent's grounded flag into Grounded, once or every frame when
	/// EveryFrame is set.
	/// </summary>
	public class GetPhysicsInfo : AbstractEntityAction<PhysicsComponent>
	{
		public bool EveryFrame;

		public FsmBool Grounded;

		protected override void OnValidatedEnter()
		{
			CollectInfo();
			if ( EveryFrame == false )
				Finish();
		}

		protected void CollectInfo()
		{
			// An unset Grounded output is skipped rather than written.
			if ( Grounded != null )
			{
				Grounded.Value = _component.Grounded;
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			CollectInfo();
		}
	}

	[ActionCategory( ActionCategory.Transform )]
	[Tooltip( "Gets the Position of a Game Object and stores it in a Vector3 Variable or each Axis in a Float Variable" )]
	public class GetPosition2D : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;

		[UIHint( UIHint.Variable )]
		public FsmVector2 vector;

		[UIHint( UIHint.Variable )]
		public FsmFloat x;

		[UIHint( UIHint.Variable )]
		public FsmFloat y;

		public Space space;
		public bool everyFrame;

		public override void Reset()
		{
			gameObject = null;
			vector = null;
			x = null;
			y = null;
			space = Space.World;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoGetPosition();

			if ( !everyFrame )
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoGetPosition();
		}

		void DoGetPosition()
		{
			var go = Fsm.GetOwnerDefaultTarget( gameObject );
			if ( go == null )
			{
				return;
			}

			// Space.Self reads localPosition, relative to the parent; storing into the Vector2
			// drops z.
			Vector3 pos = ( space == Space.World ) ? go.transform.position : go.transform.localPosition;

			vector.Value = pos;
			x.Value = pos.x;
			y.Value = pos.y;
		}
	}

	/// <summary>
	/// Heals the entity either to full or by a fixed amount, then finishes.
	/// </summary>
	[ActionCategory( ActionCategory.Level )]
	public class HealEntityAction : AbstractEntityAction<HealthComponent>
	{
		public FsmFloat HealingAmount;
		public FsmBool HealToFull;

		public override void Reset()
		{
			base.Reset();
			HealingAmount = 10f;
			HealToFull = false;
		}

		protected override void OnValidatedEnter()
		{
			if ( HealToFull.Value )
				_component.HealToFull();
			else
				_component.RegenerateHealth( Mathf.Abs( HealingAmount.Value ) );
			Finish();
		}
	}

	[ActionCategory( ActionCategory.Level )]
	public class InRangeAction : FsmStateAction
	{
		[Tooltip( "The gameobject you want to check on if it is in range" )]
		public FsmGameObject Target;

		[Tooltip( "The maximum range radius to check in" )]
		public FsmFloat RangeRadiusMax = 0f;

		[Tooltip( "The minimum range radius" )]
		public FsmFloat RangeRadiusMin = 0f;

		[Tooltip( "The fsm event to send when the object is in range" )]
		public FsmEvent SendEventOnTrue;

		[Tooltip( "The fsm event to send when the object is not in range" )]
		public FsmEvent SendEventOnFalse;

		[Tooltip( "Store the distance between this and the target" )]
		public FsmFloat StoreSqrDistance;

		[Tooltip( "Store the result of the range check" )]
		public FsmBool StoreResult;

		[Tooltip( "Repeat every frame." )]
		public bool everyFrame;
		
		[Tooltip("PositionToUseIfNoTarget")]
		public FsmVector2 TargetPosition;

		/// <summary>
		/// Squared bounds let the check compare squared distances without a square root; e.g. Min 2
		/// and Max 5 become 4 and 25, so a distance of 3 (squared 9) is in range.
		/// </summary>
		private float _sqrMaxRange;
		private float _sqrMinRange;

		public override void OnEnter()
		{
			if ( Target.Value == null )
			{
				// With no target, the TargetPosition value is used as given; the action gives up
				// only when there is no TargetPosition variable either.
				if ( TargetPosition == null )
				{
					Debug.LogWarning( "No target found to check range on" );
					if ( !everyFrame )
					{
						Finish();
					}
					return;
				}
			}
			else
			{
				// Copying the target's position here lets the range check work from TargetPosition
				// alone; z is dropped in the Vector2.
				TargetPosition.Value = Target.Value.transform.position;
			}


			_sqrMaxRange = RangeRadiusMax.Value * RangeRadiusMax.Value;
			_sqrMinRange = RangeRadiusMin.Value * RangeRadiusMin.Value;

			DoRangeCheck();

			if ( !everyFrame )
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoRangeCheck();
		}

		private void DoRangeCheck()
		{
			if ( Target?.Value || TargetPosition != null )
			{
				// Only x and y count. The distance is taken from the owner to TargetPosition, which
				// follows the target's current position when a target is set.
				if ( Target != null && Target.Value )
					TargetPosition.Value = Target.Value.transform.position;
				StoreSqrDistance.Value = ( ( Vector2 )( Owner.transform.position - ( Vector3 )TargetPosition.Value ) ).sqrMagnitude;
			}
			else
			{
				return;
			}

			// The assignment stores the result before the event is chosen; both bounds are
			// inclusive, so a distance exactly at Min or Max counts as in range.
			if ( StoreResult.Value = StoreSqrDistance.Value <= _sqrMaxRange && StoreSqrDistance.Value >= _sqrMinRange )
				Fsm.Event( SendEventOnTrue );
			else
				Fsm.Event( SendEventOnFalse );
		}
	}

	[ActionCategory( ActionCategory.Level )]
	public class GetLevelSectionBoundsAction : FsmStateAction
	{
		public FsmOwnerDefault SourcePosition;
		[ObjectType( typeof(LevelSectionBounds) )]
		public FsmObject LevelSectionBoundsObject;

		public FsmEvent FailedToFindLevelSection;

		public override void OnEnter()
		{
			base.OnEnter();

			var sourceTransform = Fsm.GetOwnerDefaultTarget( SourcePosition ).transform;
			LevelSectionBoundsObject.Value = LevelSectionBounds.GetBounds( sourceTransform.position );
			// A position outside every section leaves a null object and sends
			// FailedToFindLevelSection, but the action finishes either way.
			if ( LevelSectionBoundsObject.Value == null )
			{
				Fsm.Event( FailedToFindLevelSection );
			}

			Finish();
		}
	}

	[ActionCategory( ActionCategory.Level )]
	public class GetLevelSectionBoundsLimitsAction : FsmStateAction
	{
		[ObjectType( typeof(LevelSectionBounds) )]
		public FsmObject LevelSectionBoundsObject;

		public FsmVector2 Center;
		public FsmFloat Top;
		public FsmFloat Bottom;
		public FsmFloat Left;
		public FsmFloat Right;

		public override void OnEnter()
		{
			base.OnEnter();

			// With no bounds object, the outputs keep their previous values.
			if ( LevelSectionBoundsObject.Value == null )
			{
				Finish();
				return;
			}

			// Center and the four edges come from the bounds.
			var bounds = ( LevelSectionBoundsObject.Value as LevelSectionBounds ).Bounds;

			Center.Value = bounds.center;

			// Top takes max y and Bottom min y, so y is taken to grow upward.
			Right.Value = bounds.max.x;
			Left.Value = bounds.min.x;
			Top.Value = bounds.max.y;
			Bottom.Value = bounds.min.y;

			Finish();
		}
	}

	/// <summary>
	/// Replaces an integer variable with its remainder by modulus, once or every frame. C# keeps
	/// the sign of the dividend, e.g. -7 % 3 gives -1, and a modulus of 0 throws
	/// DivideByZeroException.
	/// </summary>
	[ActionCategory( ActionCategory.Math )]
	[Tooltip( "Adds a value to an Integer Variable." )]
	public class IntModulo : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The variable to modulo.")]
		public FsmInt intVariable;

		[RequiredField]
		[Tooltip("The value to us as modulus.")]
		public FsmInt modulus;

		[Tooltip( "Repeat every frame. NOTE: This operation will NOT be frame rate independent!" )]
		public bool everyFrame;

		public override void Reset()
		{
			intVariable = null;
			modulus = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			intVariable.Value %= modulus.Value;

			if ( !everyFrame )
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			// After the first pass the value stays the same unless the variable or modulus
			// changes, e.g. 7 % 3 gives 1 and 1 % 3 stays 1.
			intVariable.Value %= modulus.Value;
		}
	}

	/// <summary>
	/// Sets the aim line width for one weapon slot on entry, and again every frame when EveryFrame
	/// is on.
	/// </summary>
	public class ModifyAimlineRendererWidthAction : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmBool EveryFrame;
		public FsmInt Slot;
		public FsmFloat Width;

		protected override void OnValidatedEnter()
		{
			_component.SetWidth(Width.Value, Slot.Value);

			if (EveryFrame.Value)
				return;

			Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			_component.SetWidth(Width.Value, Slot.Value);
		}
	}

	/// <summary>
	/// Sets the aim line color for one slot on entry, and again every frame when EveryFrame is on.
	/// </summary>
	public class ModifyAimlineRendererColorAction : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmInt Slot;
		public FsmColor Color;
		public FsmBool EveryFrame;

		protected override void OnValidatedEnter()
		{
			_component.SetLineColor(Color.Value, Slot.Value);

			if (EveryFrame.Value)
				return;

			Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			_component.SetLineColor(Color.Value, Slot.Value);
		}

	}

	public class ModifyAimTargetScaleAction : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmBool EveryFrame;
		public FsmInt Slot;
		public FsmFloat Scale;

		protected override void OnValidatedEnter()
		{
			// With EveryFrame on, nothing is applied on entry; the first OnUpdate sets the scale.
			if (EveryFrame.Value)
				return;

			_component.SetAimTargetScale(Scale.Value, Slot.Value);
			Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			_component.SetAimTargetScale(Scale.Value, Slot.Value);
		}
	}

	public class ModifyAimTargetColorAction : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmInt Slot;
		public FsmColor Color;
		public FsmBool EveryFrame;

		protected override void OnValidatedEnter()
		{
			// As with the target scale, EveryFrame skips the entry call, and the color is first
			// set by OnUpdate.
			if(EveryFrame.Value == true)
				return;

			_component.SetAimTargetColor(Color.Value, Slot.Value);
			Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			_component.SetAimTargetColor(Color.Value, Slot.Value);
		}

	}

	public class SetAimTargetSprite : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmInt Slot;
		/// <summary>
		/// A plain Sprite field, not an FSM variable, so the sprite is fixed in the action's
		/// settings.
		/// </summary>
		public Sprite Sprite;

		protected override void OnValidatedEnter()
		{
			_component.SetAimtargetSprite(Sprite, Slot.Value);

			Finish();
		}
	}

	public class SetAimlineEnabled : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmBool AimlineEnabled;
		public FsmInt Slot;
		public FsmBool RevertOnExit;
		protected override void OnValidatedEnter()
		{
			_component.SetAimlineEnabled(AimlineEnabled.Value, Slot.Value);
			// With RevertOnExit on, the action stays active so OnExit can apply the negated flag;
			// e.g. enabling with revert leaves the aim line disabled afterwards, whatever it was
			// before.
			if (RevertOnExit.Value == false)
				Finish();
		}

		public override void OnExit()
		{
			base.OnExit();
			if(RevertOnExit.Value == true)
				_component.SetAimlineEnabled(!AimlineEnabled.Value, Slot.Value);
		}
	}

	public class SetAimTargetEnabled : AbstractEntityAction<AimLineRenderComponent>
	{
		public FsmBool AimTargetEnabled;
		public FsmInt Slot;
		public FsmBool RevertOnExit;

		protected override void OnValidatedEnter()
		{
			// Same rule as for the aim line: on exit the negated flag is applied, not the state
			// from before entry.
			_component.SetAimTargetEnabled(AimTargetEnabled.Value, Slot.Value);
			if (RevertOnExit.Value == false)
				Finish();
		}

		public override void OnExit()
		{
			base.OnExit();
			if (RevertOnExit.Value == true)
				_component.SetAimTargetEnabled(!AimTargetEnabled.Value, Slot.Value);
		}
	}

	[ActionCategory( "Entity/MovementController" )]
	public class ModifyMovementAction : FsmStateAction
	{
		public FsmOwnerDefault CoreEntity;

		[Header("Movement modifier")]
		[Tooltip( "Multiply the movement control of the coreentity by the value" )]
		public FsmVector2 MovementModifier = Vector2.one;
		[Tooltip( "Multiply the Jump height control of the coreentity by the value" )]
		public FsmFloat JumpHeightModifier = 1f;
		public FsmBool UnlimitedJumps = false;


		[Header("Application control")]
		public FsmBool RemoveOnExit = true;

		/// <summary>
		/// Kept from entry so OnExit removes the modifier from the same controller it was added to.
		/// </summary>
		private MovementController _targetController;

		public override void Reset()
		{
			base.Reset();
			MovementModifier.Value = Vector2.one;
			JumpHeightModifier.Value = 1f;
			UnlimitedJumps.Value = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			var owner = Fsm.GetOwnerDefaultTarget( CoreEntity );
			_targetController = owner ? owner.GetComponent<MovementController>() : null;
			// A missing owner or one without a MovementController logs an error and ends the
			// action without adding anything.
			if (!_targetController)
			{
				Debug.LogError( "No MovementController found to modify" );
				Finish();
				return;
			}

			// Fsm.FsmComponent is passed to both AddMovementModifier and RemoveMovementModifier,
			// pairing the removal in OnExit with this addition; no Finish call follows, so the
			// action stays active until the state exits.
			_targetController.AddMovementModifier( Fsm.FsmComponent, MovementModifier.Value, UnlimitedJumps.Value, JumpHeightModifier.Value );
		}
		public override void OnExit()
		{
			base.OnExit();

			// With RemoveOnExit off, the modifier stays on the controller after the state ends.
			if ( !RemoveOnExit.Value ) return;

			if ( _targetController )
			{
				_targetController.RemoveMovementModifier( Fsm.FsmComponent );
			}
		}
	}

	[ActionCategory( ActionCategory.Physics2D )]
	public class ModifyPhysicsAction : FsmStateAction
	{
		[Tooltip("The target Entities to modify the physics of")]
		public FsmGameObject[] Entities = new FsmGameObject[1];

		[Header( "Physics modifier" )]
		public FsmVector2 GravityModifier = Vector2.zero;
		public FsmBool OverrideFriction = false;
		public FsmVector2 FrictionOverride = Vector2.zero;
		public FsmVector2 FixedAdditionalVelocity = Vector2.zero;

		[Header( "Application control" )]
		public FsmBool RemoveOnExit = true;

		public override void Reset()
		{
			base.Reset();
			OverrideFriction = false;
			FrictionOverride.Value = new Vector2( 0, 0 );
			// Reset gives a gravity modifier of (0,1) and zero friction override and added
			// velocity.
			GravityModifier.Value = new Vector2( 0, 1 );
			FixedAdditionalVelocity.Value = new Vector2( 0, 0 );
		}

		public override void OnEnter()
		{
			base.OnEnter();

			foreach ( FsmGameObject entity in Entities )
			{
				CoreEntity entityScript = entity.Value.GetComponent<CoreEntity>();
				// Objects without a CoreEntity log a warning and are skipped; entities without a
				// physics component are skipped silently.
				if ( entityScript == null )
				{
					Debug.LogWarning( "There's a non-entity in the entity list of ModifyPhysicsAction" );
					continue;
				}

				if ( entityScript.HasPhysicsComponent )
				{
					entityScript.PhysicsComponent.AddPhysicsModifier( Fsm.FsmComponent, FrictionOverride.Value, GravityModifier.Value, FixedAdditionalVelocity.Value, OverrideFriction.Value );
				}
			}

			// The action finishes here, but the modifiers stay on the entities; OnExit takes them
			// off when RemoveOnExit is on.
			Finish();
		}

		public override void OnExit()
		{
			base.OnExit();
			if (!RemoveOnExit.Value) return;

			foreach ( FsmGameObject entity in Entities )
			{
				// Null or destroyed entries are skipped on exit, so objects gone since entry are
				// passed over without a warning.
				if ( entity == null || !entity.Value )
				{
					continue;
				}

				CoreEntity entityScript = entity.Value.GetComponent<CoreEntity>();
				if ( entityScript == null )
				{
					continue;
				}

				if ( entityScript.HasPhysicsComponent )
				{
					entityScript.PhysicsComponent.RemovePhysicsModifier( Fsm.FsmComponent );
				}
			}
		}
	}
}

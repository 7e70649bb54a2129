/*
 * Turns an aiming component toward a target object or position for one weapon slot. It sends
 * ReachedTargetAim once the component reports that this slot is on target. Entering subscribes to
 * the component's on-target callback, can set a rotation speed so the turn takes a given time, and
 * aims once. Each update finds the target again and aims again. Exiting unsubscribes and can reset
 * the slot's aim.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will aim the current <see cref="AimingComponent"/> towards the target and send an event when the entity is diredcted towards the target.
	/// </summary>
	[ActionCategory((ActionCategory)16)]
	public class AimAtAction : AbstractEntityAction<AimingComponent>
	{
		public FsmInt WeaponSlot;

		[ActionSection("Targetting")]
		public FsmGameObject Target;

		public FsmVector2 TargetPosition;

		public FsmBool UseSensePositionOnTargetObject;
		/// <summary>
		/// Only values above zero take effect; the default of -1 keeps the component's own rotation
		/// speed.
		/// </summary>
		public FsmFloat TimeToReachAimTarget = -1f;

		[ActionSection("Aiming")]
		public FsmEvent ReachedTargetAim;

		[ActionSection("On Exit")]
		public FsmBool ResetAimDirectionOnExit = false;

		public bool EveryFrame = true;

		protected override void OnValidatedEnter()
		{
			_component.OnAimingAtCurrentTarget += OnReachedTargetAim;
			UpdateTargetPosition();
			if (TimeToReachAimTarget.Value > 0f)
			{
				Vector2 targetDirection = (TargetPosition.Value - _component.SensePosition).normalized;
				// The speed is the remaining angle divided by the time. For example, a 90 degree
				// turn to make in 0.5 gives a speed of 180.
				float rotationSpeed = Vector2.Angle(_component.CurrentAimDirection[WeaponSlot.Value], targetDirection) / TimeToReachAimTarget.Value;
				_component.OverrideAimRotationSpeed(WeaponSlot.Value, rotationSpeed);
			}
			Aim();
			if (!EveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			Aim();
		}

		private void Aim()
		{
			UpdateTargetPosition();
			_component.AimingComponent.AimAtTarget(TargetPosition.Value, WeaponSlot.Value, false);
		}

		private void UpdateTargetPosition()
		{
			// With no target object, the TargetPosition already held by the variable is used
			// unchanged.
			if (Target.Value)
			{
				if (UseSensePositionOnTargetObject.Value && Target.Value.GetComponent<AimingComponent>())
				{
					TargetPosition.Value = Target.Value.GetComponent<AimingComponent>().SensePosition;
				}
				else if (Target.Value.GetComponent<CoreEntity>())
				{
					TargetPosition.Value = Target.Value.GetComponent<CoreEntity>().PivotPosition;
				}
				else
				{
					TargetPosition.Value = Target.Value.transform.position;
				}
			}
		}

		private void OnReachedTargetAim(int weaponSlot)
		{
			// The callback fires for any slot, so other slots are ignored. The speed override is
			// cleared before the event is sent.
			if (weaponSlot == WeaponSlot.Value)
			{
				if (TimeToReachAimTarget.Value > 0f)
				{
					_component.ClearAimRotationSpeedOverride(WeaponSlot.Value);
				}
				Fsm.Event(ReachedTargetAim);
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			if (_component)
			{
				_component.OnAimingAtCurrentTarget -= OnReachedTargetAim;
				if (ResetAimDirectionOnExit.Value)
				{
					_component.ResetAim(WeaponSlot.Value);
				}
			}
		}
	}
}

/*
 * Fires the weapon in one slot at a target object or position, optionally after a delay. Entering
 * zeroes the owner's movement input and either starts the attack at once or schedules it. Each
 * update keeps aiming until the salvo completes, counts down the delay, and then hands over to the
 * base weapon update.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will use the <see cref="WeaponComponent"/> in a specific WeaponSlot to attack the given target or location.
	/// </summary>
	[ActionCategory((ActionCategory)16)]
	public class DoAttack : FireWeaponAction
	{
		[ActionSection("Salvo")]
		[TooltipAttribute("The amount of seconds to wait after finishing shots/seconds")]
		public FsmFloat WaitTimeUntillSalvoStart = 0f;

		[ActionSection("Targeting")]
		[TooltipAttribute("The target object to aim at")]
		public FsmGameObject TargetObject;

		[TooltipAttribute("The target sense position")]
		public FsmVector2 TargetPosition;

		public FsmBool UseSensePositionOnTargetObject;

		protected float _attackReadyTimer;

		protected float _attackWaitTimer;

		public override void Reset()
		{
			base.Reset();
			TargetObject = null;
			TargetPosition = Vector2.zero;
			UseSensePositionOnTargetObject = true;
			WaitTimeUntillSalvoStart = 0f;
		}

		protected override void OnValidatedEnter()
		{
			if (!InitAttackValues())
			{
				return;
			}
			_component.MovementController?.SetDirectionalInput(Vector2.zero);
			if (WaitTimeUntillSalvoStart.Value <= 0f)
			{
				StartAttack();
			}
			// Example: a 1.5 s wait entered at Time.time 10 sets the ready time to 11.5. The wait
			// timer starts at 10 and grows by deltaTime in OnUpdate.
			_attackReadyTimer = Time.time + WaitTimeUntillSalvoStart.Value;
			_attackWaitTimer = Time.time;
		}

		public override void OnUpdate()
		{
			if (!_salvoComplete)
			{
				Aim();
			}
			// With no wait, both timers are equal, so updates go straight to the base. On the
			// frame the delay ends, the attack starts and the base update begins the next frame.
			if (_attackWaitTimer < _attackReadyTimer)
			{
				_attackWaitTimer += Time.deltaTime;
				if (_attackWaitTimer >= _attackReadyTimer)
				{
					StartAttack();
				}
			}
			else
			{
				base.OnUpdate();
			}
		}

		private void Aim()
		{
			// With no target object, TargetPosition is used as given. Only the sense position or
			// the transform is read, never a pivot position.
			if (TargetObject.Value)
			{
				if (UseSensePositionOnTargetObject.Value && TargetObject.Value.GetComponent<AimingComponent>())
				{
					TargetPosition.Value = TargetObject.Value.GetComponent<AimingComponent>().SensePosition;
				}
				else
				{
					TargetPosition.Value = TargetObject.Value.transform.position;
				}
			}
			_component.AimingComponent.AimAtTarget(TargetPosition.Value, WeaponSlot.Value, false);
		}
	}
}

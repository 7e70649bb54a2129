/*
 * Stuns the owning entity once the base damage build-up starts the effect, scaling the stun length
 * with the damage dealt beyond the start threshold. While stunned, the entity's replaceable FSM is
 * disabled after its active state is cached, movement is stunned, and a weapon action in progress
 * is interrupted. When the stun time passes, everything is restored, an immunity window begins and
 * EffectSwitchedState fires; after the immunity window the effect ends itself.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Custom/DamageTypeEffect/Stun")]
public class StunEffect : DamageTypeEffect
{
	[FormerlySerializedAs("StunTime")]
    public float MinimumStunDuration = 2;
	public float MaximumStunDuration = -1;
	
	[SerializeField, Tooltip("The amount of damage that needs to be dealt MORE than the start threshold to reach the maximum stun duration")] protected float _damageToReachMaximumDuration = 25f;

	public float ImmunityTime = 3;

	protected bool _isStunned = false;
	protected float _stunStartTime = -1;
	protected float _immunityStartTime = -1;
	protected float _actualStunDuration = -1;
	protected float _totalOverloadDamageDealt = -1;

	public override void Initialize(CoreEntity owner)
	{
		base.Initialize(owner);

		// A negative maximum means it was left unset; making it equal to the minimum gives a fixed
		// stun length.
		if (MaximumStunDuration < 0)
		{
			Debug.LogWarning("Initialized stun effect, but maximum stun duration was not set! Defaulting to the minimum.");
			MaximumStunDuration = MinimumStunDuration;
		}
	}

	public override void StartEffect()
    {
        base.StartEffect();
        SetStunned(_owner, true);

        _stunStartTime = Time.time;

		// Mathf.Lerp clamps its fraction to 0..1: with minimum 2, maximum 6 and 25 damage to reach
		// the maximum, 12.5 overload damage gives 4 seconds, and 30 or more gives 6.
		_totalOverloadDamageDealt = _damageDuringBuild - DamageStartThreshold;
	    _actualStunDuration = Mathf.Lerp(MinimumStunDuration,
		    MaximumStunDuration,
		    _totalOverloadDamageDealt / _damageToReachMaximumDuration);
    }

    public override void IncomingDamage(TakeDamageDescription description)
    {
        base.IncomingDamage(description);

        if (EffectStarted)
        {
	        // Damage during the stun extends it, still measured from the original _stunStartTime.
	        _totalOverloadDamageDealt +=  description.Damage.Damage;
	        _actualStunDuration = Mathf.Lerp(MinimumStunDuration,
		        MaximumStunDuration,
		        _totalOverloadDamageDealt / _damageToReachMaximumDuration);
        }
    }

    public override void UpdateEffect()
    {
        base.UpdateEffect();

		if (!EffectStarted)
		{
			return;
		}

		// With a 4 second stun started at t=10 and ImmunityTime 3, the stun lifts on the first
		// update after t=14 and the effect ends after t=17.
		if (_isStunned && (_stunStartTime + _actualStunDuration) < Time.time)
        {
            SetStunned(_owner, false);

            _immunityStartTime = Time.time;


			RemoveVisualEffect();
			EffectSwitchedState?.Invoke(this);

        }
        else if(!_isStunned && (_immunityStartTime + ImmunityTime) < Time.time)
        {
            //Destroy this effect after immunity has worn off
            EndEffect();
        }
	}

    public override void SwitchEffectState()
    {
        base.SwitchEffectState();
        SetStunned(_owner, false);
		RemoveVisualEffect();
    }

    public void SetStunned(CoreEntity affectedEntity, bool stun)
    {
        // Repeated calls with the same value do nothing, so the state is cached only once per
        // stun.
        if(_isStunned == stun)
        {
            return;
        }

		//FSM
        if(affectedEntity.DamageEffectHandlerComponent.FSMToReplace)
        {
			//Cache the state but also make sure this wasn't already called
			if (stun)
			{
				_stateBeforeStun = affectedEntity.DamageEffectHandlerComponent.FSMToReplace.ActiveStateName;
			}

            affectedEntity.DamageEffectHandlerComponent.FSMToReplace.enabled = !stun;

			if (!stun)
			{
				affectedEntity.DamageEffectHandlerComponent.FSMToReplace.SetState(_stateBeforeStun);
			}  
        }

		//Movement

		affectedEntity.MovementController.Stun(stun);

        //Interrupt attack animation
		if (stun && affectedEntity.HasWeaponManagerComponent)
		{
			affectedEntity.WeaponManagerComponent.InterruptCurrentWeaponAction();
		}

        _isStunned = stun;
    }

    public override void OnDeath(HealthComponent healthComp, 
        CoreEntity source = null, 
        EDamageType killingDamageType = EDamageType.EDT_Physical)
    {
        // Unstunning before the base death handling restores the FSM and movement first.
        SetStunned(_owner, false);
        base.OnDeath(healthComp, source, killingDamageType);
	}
    private string _stateBeforeStun;
}

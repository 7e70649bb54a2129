/*
 * Jams the weapon during sustained fire. Once fire has lasted a minimum time, each shot may
 * disable the weapon for a fixed period, and past a maximum time every shot does. Start and stop
 * firing keep a start time that carries over recent firing, and each fire event runs the jam
 * check. A coroutine on the owner disables the weapon, waits, then enables it again.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Jammed")]
public class Jammed : WeaponMod
{
	public float MinTimeToPassBeforeJammed= 5;
	public float MaxTimeToPassBeforeJammed = 10;
	public float RandomJammedPercentage = 10;
	public float JammedTime = 2;

	private float _startJamTime = -1;
	private float _shootingDuration = -1;
	private float _startTime = -1;
	private float _endTime = -1;
	private Coroutine _activeCoroutine;
	private bool _wasJammed = false;

	public override void ActivateWeaponModAuthority()
	{
		base.ActivateWeaponModAuthority();
		if (_ownerWeapon.Disabled)
		{
			// If the weapon is already disabled on activation, a fresh jam cycle runs so the
			// weapon is enabled again after the jam time.
			_activeCoroutine = _owner.StartCoroutine(ApplyJammed());
		}
		_ownerWeapon.OnStartFiring += ResetTimers;
		_ownerWeapon.OnStopFiring += SetTimers;


		_ownerWeapon.OnFire += UpdateJam;
	}

	void UpdateJam(int slot)
	{
		if(MinTimeToPassBeforeJammed > 0)
		{
			if(_startTime + MinTimeToPassBeforeJammed > Time.time)
			{
				return;
			}
		}

        if (MaxTimeToPassBeforeJammed > 0)
        {
            if (_startTime + MaxTimeToPassBeforeJammed < Time.time)
            {
                _activeCoroutine = _owner.StartCoroutine(ApplyJammed());
                return;
            }
        }

        // Random.Range with ints returns 0 to 99, so a percentage of 10 jams about one shot in
        // ten.
        if(Random.Range(0,100) < RandomJammedPercentage)
		{
			_activeCoroutine = _owner.StartCoroutine(ApplyJammed());
		}
	}

	void ResetTimers(int slot)
	{
		_startTime = Time.time;
		var timeSinceLastUse = _startTime - _endTime;

		// Backdates the start when the last burst outlasted the pause since it. For example,
		// firing 4 s, resting 1 s and restarting at 10 sets the start to 7. Right after a jam,
		// this carry-over is skipped.
		if(_shootingDuration > timeSinceLastUse  && !_wasJammed)
		{
			_startTime -= _shootingDuration - timeSinceLastUse;
		}
		_wasJammed = false;
		// Re-enables the weapon on a new trigger pull once the jam period has passed.
		if (_ownerWeapon.Disabled &&  _startJamTime + JammedTime < Time.time)
		{
			_owner.WeaponManagerComponent.DisableWeapon(false, _ownerWeapon.WeaponSlot);
		}

	}
	void SetTimers(int slot)
	{
		_endTime = Time.time;
		_shootingDuration = _endTime - _startTime;
	}

	IEnumerator ApplyJammed()
	{
		_owner.WeaponManagerComponent.DisableWeapon(true, _ownerWeapon.WeaponSlot);
		_startJamTime = Time.time;
		_wasJammed = true;
		//Not firing could still lead to getting jammed. let it wait and if it's still getting jammed it can get jammed on the next beam, or end the coroutine.
		if (JammedTime > 0)
		{
			yield return new WaitForSeconds(JammedTime);
		}
		else
		{
			yield return null;
		}
		_owner.WeaponManagerComponent.DisableWeapon(false, _ownerWeapon.WeaponSlot);
	}

	public override void DisableWeaponModAuthority()
	{
		base.DisableWeaponModAuthority();
		if (_activeCoroutine != null)
		{
			_owner.StopCoroutine(_activeCoroutine);
		}
		_ownerWeapon.OnStartFiring -= ResetTimers;
		_ownerWeapon.OnFire -= UpdateJam;
		_ownerWeapon.OnStopFiring -= SetTimers;
	}
}

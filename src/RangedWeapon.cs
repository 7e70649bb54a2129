/*
 * Adds spread and a straight-line trajectory preview to projectile weapons. A shot counter runs
 * down from _amountOfShotsToReachMaxSpread, widening the allowed angle from _minimumSpread to
 * _maximumSpread. Each shot picks a random angle within that cap and within _maxSpreadStep of the
 * last one. Stopping fire records a time; the next start restores the counter in proportion to the
 * elapsed time, and a reload restores it fully.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Custom/Weapons/RangedWeapon")]
public class RangedWeapon : ProjectileWeapon
{
	[SerializeField, Header("Spread")]
	protected float _timeBeforeCompleteSpreadReset = 2;
	[SerializeField]
	protected float _minimumSpread;
	[SerializeField]
	protected float _maximumSpread = 1;
	[SerializeField]
	protected float _maxSpreadStep = 10;
	[SerializeField]
	protected int _amountOfShotsToReachMaxSpread = 2;

	public bool ApplySpreadToAnimation = false;


	public float TrajectoryDrawLength = 25;
	[FormerlySerializedAs("NUM_TRAJECTORY_POINTS")]
	public int TrajectoryPoints = 2;
	protected List<Vector3> _trajectory = new List<Vector3>();

	/// <summary>
	/// Zero means full spread; CalculateDirection decrements it per shot.
	/// </summary>
	protected int _amtOfShotsLeftForMaxSpread;
	protected float _timeFireEnded;
	protected float _spread;
	protected float _spreadTimeStamp;

	protected override void Awake()
	{
		base.Awake();
		_amtOfShotsLeftForMaxSpread = _amountOfShotsToReachMaxSpread;
	}

	protected override Vector2 CalculateDirection(Vector2 dir)
	{
		float t = 1.0f;
		if (_amountOfShotsToReachMaxSpread > 0)
		{
			// Example: min 0, max 1, 2 shots: the first shot gives t 0 and a cap of 0, the second
			// t 0.5 and a cap of 0.5, later shots a cap of 1.
			t = 1.0f - ((float)_amtOfShotsLeftForMaxSpread / (float)_amountOfShotsToReachMaxSpread);
		}

		float deltaSpread = _maximumSpread - _minimumSpread;
		var maxSpread = t * deltaSpread;
		maxSpread += _minimumSpread;

		// The new angle, in degrees, stays within the cap and within _maxSpreadStep of the
		// previous angle.
		_spread = Random.Range(Mathf.Max(-maxSpread, _spread - _maxSpreadStep),
			Mathf.Min(_spread + _maxSpreadStep, maxSpread));

		if (_amtOfShotsLeftForMaxSpread > 0)
		{
			_amtOfShotsLeftForMaxSpread--;
		}

		if (!ApplySpreadToAnimation)
		{
			dir = Quaternion.AngleAxis(_spread, Vector3.forward) * dir;
		}
		else
		{
			// In animation mode the direction stays unrotated, and the timestamp lets GetSpread
			// ease _spread back to zero.
			_spreadTimeStamp = Time.time;
		}

		return dir;
	}

	public float GetSpread()
	{ 
		// Fades from _spread to 0 over _timeBeforeCompleteSpreadReset seconds after the last shot;
		// Lerp clamps beyond that.
		return Mathf.Lerp(_spread, 0.0f, (Time.time - _spreadTimeStamp) / _timeBeforeCompleteSpreadReset);
	}


	public override List<Vector3> GetTrajectory_Internal()
	{
		_trajectory.Clear();
		Vector2 from = Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0);
		Vector2 dir = Owner.AnimationComponent.GetAimDirection(WeaponSlot, 0);
		if (UseCursorAsDirectionWhenFiring && IsFiring)
		{
			dir = (Owner.AimingComponent.GetCurrentAimPos(WeaponSlot, false) - from).normalized;
		}

		Vector2 to = from + dir * TrajectoryDrawLength;
		if (_checkIfNozzleIsObstructed)
		{
			RaycastHit2D hit;
			float length = Vector2.Distance(Owner.AimingComponent.SensePosition, from);
			int mask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(Owner.EntityTeam);
			// Unlike the particle preview, the forward ray runs only when the backward one hits
			// nothing.
			if (hit = Physics2D.Raycast(from - dir * length, dir, length, mask)) // we hit something
			{
				from = hit.point;
				to = hit.point;
			}
			else if (hit = Physics2D.Raycast(from, dir, TrajectoryDrawLength, mask))
			{
				to = hit.point;
			}
		}

		_trajectory.Add(from);
		_trajectory.Add((from + to) / 2);
		_trajectory.Add(to);

		return _trajectory;
	}

	public override void WantToStartFiring()
	{
		ApplyStartingSpread();
		base.WantToStartFiring();
	}

	protected virtual void ApplyStartingSpread()
	{
		// Example: 4 shots for max, 0 left, stopped 1 s ago with a 2 s reset: 0.5 · 4 restores 2
		// shots, truncated by the int cast.
		float spreadDelta = Time.time - _timeFireEnded;
		if (_amtOfShotsLeftForMaxSpread != _amountOfShotsToReachMaxSpread)
		{
			if (spreadDelta < _timeBeforeCompleteSpreadReset)
			{
				spreadDelta /= _timeBeforeCompleteSpreadReset;
				int diff = _amountOfShotsToReachMaxSpread - _amtOfShotsLeftForMaxSpread;
				_amtOfShotsLeftForMaxSpread += (int)(spreadDelta * diff);
				_amtOfShotsLeftForMaxSpread =
					Mathf.Clamp(_amtOfShotsLeftForMaxSpread, 0, _amountOfShotsToReachMaxSpread);
			}
			else
			{
				_amtOfShotsLeftForMaxSpread = _amountOfShotsToReachMaxSpread;
			}
		}
	}

	public override void WantToStopFiring(bool force)
	{
		base.WantToStopFiring(force);
		_timeFireEnded = Time.time;
	}


	public override void Reload(int slot)
	{
		if (slot != WeaponSlot)
		{
			return;
		}

		// A reload restores minimum spread before the base reload runs.
		_amtOfShotsLeftForMaxSpread = _amountOfShotsToReachMaxSpread;

		base.Reload(slot);
	}
}

/*
 * Turns the weapon into a vacuum that pulls nearby pullable objects toward its nozzle and swallows
 * the first one that comes within pickup range. It then fires a networked projectile prefab toward
 * the aim point. Control moves by swapping event handlers. Start firing begins a pull and hooks
 * stop firing to end it. A pickup unhooks both and hooks the shot instead, and the shot hooks the
 * pull again.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/GrotVacuum")]
public class GrotVacuum : WeaponMod
{
	public float PickUpRadius = 1;
	public float PullRadius = 3;
	public float ShootForce = 10;
	public float PullForce = 10;
	public float WallHitSpawnOffset = 2;

	[Header("Prefabs")]
	public GameObject AngryGrot;

	[Header("Design (dev)")]
	public bool FireImmediately;
	public bool FireThroughWalls;

	protected bool _holdingGrot;
	protected List<PullableComponent> _pulls = new List<PullableComponent>();

	public override void ActivateWeaponModAuthority()
	{
		base.ActivateWeaponModAuthority();
		_ownerWeapon.OnStartFiring += StartPull;

		//Pull in Update
	}

	public override void UpdateAuthority()
	{
		base.UpdateAuthority();
		if (!_holdingGrot)
		{
			if (_ownerWeapon.WantsToFire)
			{
				CollectPulls();
			}

			foreach (PullableComponent pull in _pulls)
			{
				pull.UpdatePullForce(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0), PullForce);

				var grotDist = Vector2.Distance(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0), pull.transform.position);

				// This is overwritten for each object, so the flag ends true only when the loop
				// breaks on a pickup.
				_holdingGrot = grotDist < PickUpRadius;

				if (_holdingGrot)
				{
					// The swallowed object is destroyed over the network. The break below is
					// needed because the list is changed while it is being enumerated, and the
					// next step would throw.
					PhotonNetwork.Destroy(pull.photonView);
					_pulls.Remove(pull);
					// With immediate firing, the projectile goes out at once and the handlers stay
					// as they are. Otherwise, the remaining pulls are released and the next start
					// of firing shoots instead of pulling.
					if (FireImmediately)
					{
						TeleportGrotToMouse(_ownerWeapon.WeaponSlot);
					}
					else
					{
						_ownerWeapon.OnStartFiring -= StartPull;
						_ownerWeapon.OnStopFiring -= StopPull;
						foreach (PullableComponent grot in _pulls)
						{
							grot?.StopPull();
						}
						_pulls.Clear();


						_ownerWeapon.OnStartFiring += TeleportGrotToMouse;
					}

					break;
				}
			}
		}
	}

	protected void StartPull(int slot)
	{
		CollectPulls();
		_ownerWeapon.OnStartFiring -= StartPull;
		_ownerWeapon.OnStopFiring += StopPull;
	}

	protected void CollectPulls()
	{
		foreach (PullableComponent pullObject in FindObjectsOfType<PullableComponent>())
		{
			// Objects in range that are not yet pulled join the list. Pulled objects outside the
			// radius are released and dropped from the list.
			if (Vector2.Distance(pullObject.transform.position, _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0)) < PullRadius)
			{
				if(!pullObject.Pulled)
				{
					_pulls.Add(pullObject);
					pullObject.StartPull(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0), PullForce);
				}
				
			}
			else if(pullObject.Pulled)
			{
				pullObject.StopPull();
				_pulls.Remove(pullObject);
			}
		}
	}

	protected void StopPull(int slot)
	{
		foreach (PullableComponent pull in _pulls)
		{
			pull.StopPull();
		}

		_pulls.Clear();

		_ownerWeapon.OnStartFiring += StartPull;
		_ownerWeapon.OnStopFiring -= StopPull;
	}

	protected void TeleportGrotToMouse(int slot)
	{
		_holdingGrot = false;

		//Is an object in the way ?
		var rayCheck = Physics2D.Raycast(_owner.AimingComponent.SensePosition, _owner.AnimationComponent.GetAimDirection(WeaponSlot, 0), Vector2.Distance(_owner.AimingComponent.GetCurrentAimPos(_ownerWeapon.WeaponSlot), _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0)), PhysicsDefines.ImpassableLayerOnlyMask);

		//Where to spawn the grot is by default the mouse position
		var spawnPos = _owner.AimingComponent.GetCurrentAimPos(_ownerWeapon.WeaponSlot);
		if (!FireThroughWalls && rayCheck)//if hit something spawn the grot on the other side of the thing you hit
		{
			// Places the projectile along the hit surface's normal. For example, an offset of 2
			// puts it two units out from the wall toward the caster.
			spawnPos = rayCheck.point + (rayCheck.normal * WallHitSpawnOffset);
		}

		var phys = GGWPUNUtility.PUNInstantiate(AngryGrot, spawnPos, Quaternion.identity).GetComponent<PhysicsComponent>();

		var force = _owner.AnimationComponent.GetAimDirection(WeaponSlot, 0) * ShootForce;

		phys.ApplyForce(force);

		if (!FireImmediately)
		{
			_ownerWeapon.OnStartFiring -= TeleportGrotToMouse;
			// Restores the pull handler so the next start of firing begins pulling again.
			_ownerWeapon.OnStartFiring += StartPull;
		}
	}


	//When taking out the weapon while it still has grot's
	public override void DisableWeaponModAuthority()
	{
		base.DisableWeaponModAuthority();
		_ownerWeapon.OnStartFiring -= TeleportGrotToMouse;
		_ownerWeapon.OnStartFiring -= StartPull;
		_ownerWeapon.OnStopFiring -= StopPull;
	}
}

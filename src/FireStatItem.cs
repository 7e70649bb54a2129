/*
 * Counts shots fired by the registered character, optionally restricted to a list of weapons. Each
 * fire event on index 0 checks the player tags, reads the active weapon at index 0 and compares it
 * by UniqueHash.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FireStatItem", menuName = "Custom/Stats/Fire stat item")]
public class FireStatItem : StatItem
{
	protected CoreEntity _source;

	[Header("Weapons")]
	[SerializeField]
	protected List<Weapon> _weaponsToCheck;

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player;
		_source.WeaponManagerComponent.OnFire[0] += OnFire;
	}

	protected void OnFire()
	{
		if (!_source)
		{
			return;
		}

		if (!_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
		{
			return;
		}

		Weapon firedWeapon = _source.WeaponManagerComponent.GetActiveWeapon(0);
		if (firedWeapon == null)
		{
			return;
		}

		// An empty list counts every weapon.
		if (_weaponsToCheck.Count == 0 || _weaponsToCheck.Find(weapon => weapon != null && weapon.UniqueHash == firedWeapon.UniqueHash))
		{
			IncreaseStat(1);
		}
	}
}

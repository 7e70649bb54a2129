/*
 * Holds a player's chosen weapon for each category and keeps it in sync over Photon. WeaponLoadout
 * is a category-to-weapon dictionary that flattens itself to category and weapon-hash arrays for
 * Unity and binary serialization, and rebuilds the weapons from the hashes when read back. On the
 * authority, PlayerLoadoutManager restores the saved class, clan, hat and weapons, then broadcasts
 * each choice through RPCs whose handlers set the properties and raise change events. It also
 * caches the last main weapon category and the bomb ammo held at death.
 */
#region Using Statements

using Photon.Pun;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

#endregion

[System.Serializable]
public class WeaponLoadout:Dictionary<WeaponCategory, Weapon>, ISerializationCallbackReceiver
{
	[SerializeField]
	WeaponCategory[] keys;
	[SerializeField]
	int[] values;

	/// <summary>
	/// Fills only categories that already exist and are empty, so chosen weapons stay in place and
	/// no category is added. In versus it does nothing.
	/// </summary>
	public void Init()
	{
		if(GameSettings.IsVersus)
		{
			return;
		}

		foreach(Weapon weapon in ZENMERENGlobalSettings.UnlockedStartingWeapons)
		{
			if(weapon && ContainsKey(weapon.Category) && this[weapon.Category] == null)
			{
				this[weapon.Category] = weapon;
			}
		}
	}

	public void ClearCategory(WeaponCategory category)
	{
		if(Keys == null)
		{
			return;
		}

		if(ContainsKey(category))
		{
			this[category] = null;
		}
	}

	/// <summary>
	/// Runs Init first so that empty slots get starting weapons, then copies over only the non-null
	/// weapons for categories this loadout already has; a null in the source never clears a slot.
	/// </summary>
	public void Copy(WeaponLoadout loadoutToCopy)
	{
		Init();

		if (loadoutToCopy != this && loadoutToCopy != null)
		{
			Debug.Log("Copying loadout");

			foreach (var kvp in loadoutToCopy)
			{
				if (ContainsKey(kvp.Key) && kvp.Value != null)
				{
					this[kvp.Key] = kvp.Value;
				}
			}
		}
	}

	public WeaponLoadout()
	{
	}

	/// <summary>
	/// Creates each given category with no weapon. This key set is fixed, because Init, Copy and
	/// ClearCategory never add categories.
	/// </summary>
	public WeaponLoadout(WeaponCategory[] baseKeys)
	{
		foreach (WeaponCategory key in baseKeys)
		{
			this[key] = null;
		}
	}

	/// <summary>
	/// Writes parallel arrays and stores an empty slot as hash -1. The arrays are reused while
	/// their length still matches Count.
	/// </summary>
	public void OnBeforeSerialize()
	{
		int amount = Count;

		if (keys == null || keys.Length != Count)
		{
			keys = new WeaponCategory[amount];
		}

		if (values == null || values.Length != Count)
		{
			values = new int[amount];
		}

		int index = 0;
		foreach (var kvp in this)
		{
			keys[index] = kvp.Key;
			values[index] = kvp.Value == null ? -1 : kvp.Value.UniqueHash;
			index++;
		}
	}

	/// <summary>
	/// Rebuilds the dictionary by resolving each hash to a weapon, then drops the arrays. If a
	/// category appears twice, the later weapon is kept.
	/// </summary>
	public void OnAfterDeserialize()
	{
		if (keys == null || values == null || this == null)
		{
			return;
		}

		Clear();

		int amount = keys.Length;
		for (int index = 0; index < amount; index++)
		{
			if (ContainsKey(keys[index]))
			{
				this[keys[index]] = GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(values[index]);
			}
			else
			{
				Add(keys[index], GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(values[index]));
			}
		}

		keys = null;
		values = null;
	}

	/// <summary>
	/// Binary serialization stores the same two arrays under the keys k and v, which the matching
	/// constructor reads back.
	/// </summary>
	public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		OnBeforeSerialize();

		info.AddValue("k", keys, typeof(WeaponCategory[]));
		info.AddValue("v", values, typeof(int[]));
	}
	public WeaponLoadout(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		keys = (WeaponCategory[])info.GetValue("k", typeof(WeaponCategory[]));
		values = (int[])info.GetValue("v", typeof(int[]));

		OnAfterDeserialize();
	}
}

public class PlayerLoadoutManager : ZENMERENNetworkBehaviour
{
	public delegate void OnChangedLoadOutSelection();
	public OnChangedLoadOutSelection OnUpdatedWeaponLoadout;
	public OnChangedLoadOutSelection OnAvailableWeaponsChanged;

	public delegate void OnChangedCharacterClassEvent(CharacterClassId newCharacterClass);
	public OnChangedCharacterClassEvent OnUpdatedCharacterClass;

	public delegate void OnChangedTeamEvent(EntityTeam newTeam);
	public OnChangedTeamEvent OnChangedTeam;

	public delegate void OnChangedCharacterClanEvent(CharacterClanId newClan);
	public OnChangedCharacterClanEvent OnUpdatedCharacterClan;

	public delegate void OnChangedCharacterHatEvent(HatDescription hat);
	public OnChangedCharacterHatEvent OnUpdatedCharacterHat;
	protected ZENMERENPlayer _owner;
	public ZENMERENPlayer Owner
	{
		get
		{
			if (!_owner)
			{
				_owner = GetComponent<ZENMERENPlayer>();
			}

			return _owner;
		}
	}

	/// <summary>
	/// Starts with the five listed categories, each empty.
	/// </summary>
	[System.NonSerialized]
	public WeaponLoadout WeaponLoadout = new WeaponLoadout(new WeaponCategory[] { WeaponCategory.Shoota, WeaponCategory.Slugga, WeaponCategory.Boomstikk, WeaponCategory.RokkitLauncha, WeaponCategory.Burna });

	public CharacterClassId CharacterClass { get; protected set; }
	public CharacterClanId Clan { get; protected set; }

	public HatDescription SelectedHat { get; protected set; }

	public List<Weapon> DemoWeapons = new List<Weapon>();

	[Header("Demo settings")]
	public CharacterClassId DemoClass;

	public CharacterClanId DemoClan;
	public int DemoHatIndex;

	/// <summary>
	/// Stays -1 until the player character dies holding a PhysicsProjectile weapon.
	/// </summary>
	public int CachedStikkBombAmmo { get; protected set; } = -1;
	//Caching the equipped weapon is necessary for boss spawning implementation
	public WeaponCategory CachedEquippedWeapon { get; protected set; }

	/// <summary>
	/// Order matters: the profile loadout is prepared for versus or campaign before its saved copy
	/// is broadcast. Class, clan and hat come from profile slots indexed by the local player index.
	/// </summary>
	protected override void PreStartAuthority()
	{
		base.PreStartAuthority();

		CharacterClassId savedClass = ProfileManager.SavedCharacterClassArray[Owner.LocalPlayerIndex];
		CharacterClanId savedClan = ProfileManager.SavedCharacterClanArray[Owner.LocalPlayerIndex];
		HatDescription savedHat = PUNHatReferenceManager.GetAtIndex(ProfileManager.SavedHatIndices[Owner.LocalPlayerIndex]);

		if (GameSettings.IsVersus)
		{
			ProfileManager.UpdateVersusWeaponLoadout(Owner, null);
		}
		else
		{
			ProfileManager.InitializeCampaignWeaponLoadout(Owner);
		}

		RPCBuffered("RPCUpdateWeaponLoadout", ProfileManager.SavedWeaponLoadout[Owner.LocalPlayerIndex]);

		SetSelectedClass(savedClass);
		SetSelectedClan(savedClan);
		SetSelectedHat(savedHat);

		Owner.OnAssignedPlayerCharacter += OnAssignedPlayerCharacter;
	}

	private void OnAssignedPlayerCharacter(CoreEntity playerCharacter)
	{
		playerCharacter.WeaponManagerComponent.OnSwitchWeapons[0] += OnSwitchWeapons;
		playerCharacter.HealthComponent.OnDeathEvent += OnPlayerCharacterDied;
	}

	/// <summary>
	/// Skips the None, PhysicsProjectile and Melee categories, so the cache keeps the last weapon
	/// of any other category.
	/// </summary>
	private void OnSwitchWeapons(Weapon oldWeapon, Weapon newWeapon, int slot)
	{
		if(newWeapon && newWeapon.Category != WeaponCategory.None && newWeapon.Category != WeaponCategory.PhysicsProjectile && newWeapon.Category != WeaponCategory.Melee)
		{
			CachedEquippedWeapon = newWeapon.Category;
		}
	}

	private void OnPlayerCharacterDied(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
	{
		Weapon bombOnBelt = context.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.PhysicsProjectile);

		if (bombOnBelt)
		{
			CachedStikkBombAmmo = bombOnBelt.AmmoInClip;
		}
	}

	/// <summary>
	/// Empties the category and then fills it. Only an empty slot is filled, so the first matching
	/// usable weapon wins; if none matches, the category stays empty. The whole loadout is then
	/// broadcast.
	/// </summary>
	public void GiveFirstAvailableVersusWeaponOfCategory(WeaponCategory category)
	{
		//Clear the current weapon from the category
		WeaponLoadout.ClearCategory(category);
		List<Weapon> availableVersusWeapons = VersusSettingsLibrary.GetUsableWeapons();

		foreach(Weapon weapon in availableVersusWeapons)
		{
			if(weapon && weapon.Category == category && WeaponLoadout.ContainsKey(weapon.Category) && WeaponLoadout[weapon.Category] == null)
			{
				WeaponLoadout[weapon.Category] = weapon;
			}
		}

		OnAvailableWeaponsChanged?.Invoke();

		//Override the weapons
		RPCBuffered("RPCUpdateWeaponLoadout", WeaponLoadout);
	}

	/// <summary>
	/// Categories are collected first and replaced afterwards, because replacing them inside the
	/// loop would change the loadout while it is being enumerated.
	/// </summary>
	public void CheckWeaponSelection()
	{
		var usableWeapons = VersusSettingsLibrary.GetUsableWeapons();

		var categories = new List<WeaponCategory>();

		foreach(var kvp in WeaponLoadout)
		{
			if(!usableWeapons.Contains(kvp.Value))
			{
				if(kvp.Key != WeaponCategory.None)
				{
					categories.Add(kvp.Key);
				}
			}
		}

		foreach(var category in categories)
		{
			GiveFirstAvailableVersusWeaponOfCategory(category);
		}
	}

	/// <summary>
	/// Only a different weapon, compared by UniqueHash, is stored, and outside versus it is also
	/// saved to the profile. The loadout is broadcast either way.
	/// </summary>
	public void SetSelectedWeapon(WeaponCategory category, Weapon weapon)
	{
		if(!IsLocal)
		{
			return;
		}

		if(WeaponLoadout[category] == null || (WeaponLoadout[category].UniqueHash != weapon.UniqueHash))
		{
			WeaponLoadout[category] = weapon;

			//Only save weapons used in campaign
			if (!GameSettings.IsVersus)
			{
				ProfileManager.SaveWeaponLoadout(WeaponLoadout, Owner.LocalPlayerIndex);
			}
		}

		RPCBuffered("RPCUpdateWeaponLoadout", WeaponLoadout);
	}

	[PunRPC]
	public void RPCUpdateWeaponLoadout(WeaponLoadout newLoadout)
	{
		//Only copy the categories that have valid values
		//This prevents clients that do not have the weapons, such as demos not having the caw gun from receiving a null weapon loadout
		Debug.Log("Receiving weapon loadout update " + newLoadout.Count + " - " + photonView.ControllerActorNr);
		// Copy also runs Init, so empty local slots can receive starting weapons here.
		WeaponLoadout.Copy(newLoadout);

		OnUpdatedWeaponLoadout?.Invoke();
	}

	/// <summary>
	/// Saves only when the class changes but always broadcasts, so the RPC handler is the one place
	/// where CharacterClass is set and its event is raised.
	/// </summary>
	public void SetSelectedClass(CharacterClassId characterClass)
	{
		if (CharacterClass != characterClass)
		{
			ProfileManager.SaveCharacterClass(characterClass, Owner.LocalPlayerIndex);
		}

		RPCBuffered("RPCUpdateSelectedClass", characterClass);
	}

	[PunRPC]
	public void RPCUpdateSelectedClass(CharacterClassId characterClass)
	{
		CharacterClass = characterClass;
		OnUpdatedCharacterClass?.Invoke(CharacterClass);
	}

	/// <summary>
	/// As with the class, the clan is saved only on a change, and the RPC handler sets Clan on each
	/// receiving client.
	/// </summary>
	public void SetSelectedClan(CharacterClanId clanId)
	{
		if(!IsLocal)
		{
			return;
		}

		if (Clan != clanId)
		{
			ProfileManager.SaveCharacterClan(clanId, Owner.LocalPlayerIndex);
		}

		RPCBuffered("RPCSetSelectedClan", clanId);
	}

	[PunRPC]
	public void RPCSetSelectedClan(CharacterClanId clanId)
	{
		Clan = clanId;
		OnUpdatedCharacterClan?.Invoke(Clan);
	}

	/// <summary>
	/// The hat is saved and sent as its integer value, and the RPC handler casts it back.
	/// </summary>
	public void SetSelectedHat(HatDescription newHatIndex)
	{
		if(!IsLocal)
		{
			return;
		}

		if (SelectedHat != newHatIndex)
		{
			ProfileManager.SaveCharacterHatIndex((int)newHatIndex, Owner.LocalPlayerIndex);
		}

		RPCBuffered("RPCSetSelectedHatIndex", (int)newHatIndex);
	}

	[PunRPC]
	public void RPCSetSelectedHatIndex(int newHatIndex)
	{
		SelectedHat = (HatDescription)newHatIndex;
		OnUpdatedCharacterHat?.Invoke((HatDescription)newHatIndex);
	}
}

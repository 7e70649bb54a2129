/*
 * Gives static access to a weapon catalogue asset that maps integer keys to Addressables weapon
 * references, each with a category and an unlockable flag. The asset is loaded once through the
 * manager references, either blocking through Initialize or as a coroutine through
 * InitializeAsync, and is then kept in a static field. The lookup and listing methods load each
 * weapon asset from its reference, wait for it, and for listings release the reference again once
 * the result has been collected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[CreateAssetMenu(fileName = "PUNWeaponReferences", menuName = "Custom/PUNWeaponReferences asset")]
public class GGWPUNWeaponReferenceManager : ScriptableObject
{
	/// <summary>
	/// Describes one catalogue entry; GetWeapons and GetWeaponsAsync filter on unlockable and
	/// WeaponCategory.
	/// </summary>
	[System.Serializable]
	public class WeaponDescription
	{
		public bool unlockable = false;
		public WeaponCategory WeaponCategory;
		public AssetReferenceT<Weapon> AssetReference;
	}

	[System.Serializable]
	public class IntHashWeaponDescriptionDictionary : SerializableDictionary<int, WeaponDescription>
	{
	}

	/// <summary>
	/// Holds the instantiated copy of the catalogue asset, so the dictionary belongs to the copy
	/// and not to the loaded asset.
	/// </summary>
	private static GGWPUNWeaponReferenceManager _instance = null;

	[SerializeField, HideInInspector]
	protected IntHashWeaponDescriptionDictionary _dicWeaponReferences = new IntHashWeaponDescriptionDictionary();

	public int WeaponCount { get { return _dicWeaponReferences.Count; } }

	/// <summary>
	/// Loads and instantiates the asset synchronously on first use; later calls return the cached
	/// copy.
	/// </summary>
	public static GGWPUNWeaponReferenceManager Initialize()
	{
		if (_instance == null)
		{
			_instance = AddressableUtility.InstantiateForceLoad<GGWPUNWeaponReferenceManager>(ManagerReferences.WeaponReferenceManagerAssetReference);
		}

		return _instance;
	}

	/// <summary>
	/// Coroutine form of Initialize; a caller has to yield it before reading _instance.
	/// </summary>
	public static IEnumerator InitializeAsync()
	{
		if (_instance == null)
		{
			AsyncOperationHandle<GGWPUNWeaponReferenceManager> op = ManagerReferences.WeaponReferenceManagerAssetReference.LoadAssetAsync<GGWPUNWeaponReferenceManager>();

			yield return op;

			_instance = Instantiate(op.Result);
		}
	}

	/// <summary>
	/// Returns null when the catalogue could not be loaded.
	/// </summary>
	public static Weapon GetWeaponObjectForHash(int weaponHash)
	{
		if (Initialize())
		{
			return _instance.GetWeaponObjectForHash_internal(weaponHash);
		}

		return null;
	}

	/// <summary>
	/// Returns null for an unregistered hash. An asset already loaded through this reference is
	/// returned without a new load, and the reference is released before returning. A new load stays held.
	/// </summary>
	private Weapon GetWeaponObjectForHash_internal(int weaponHash)
	{
		Weapon weapon = null;

		if (_dicWeaponReferences.ContainsKey(weaponHash))
		{
			if (_dicWeaponReferences[weaponHash].AssetReference.Asset)
			{
				Weapon loadededWeapon = (Weapon)_dicWeaponReferences[weaponHash].AssetReference.Asset;
				_dicWeaponReferences[weaponHash].AssetReference.ReleaseAsset();
				return loadededWeapon;
			}

			var op = Addressables.LoadAssetAsync<Weapon>(_dicWeaponReferences[weaponHash].AssetReference);

			op.WaitForCompletion();

			weapon = op.Result;
		}	

		return weapon;
	}

	/// <summary>
	/// Reuses the caller's list by clearing it, or creates one if null. A None category matches
	/// every entry, and when onlyUnlockable is set, entries without the flag are skipped before the
	/// category is checked.
	/// </summary>
	public static void GetWeapons(ref List<Weapon> weaponlist, WeaponCategory weaponCategory = WeaponCategory.None, bool onlyUnlockable = false)
	{
		if (!Initialize())
			return;

		if (weaponlist == null)
		{
			weaponlist = new List<Weapon>();
		}
		else
		{
			weaponlist.Clear();
		}

		foreach(var weaponDescription in _instance._dicWeaponReferences)
		{
			if (onlyUnlockable && !weaponDescription.Value.unlockable)
				continue;

			if (weaponCategory == WeaponCategory.None || weaponCategory == weaponDescription.Value.WeaponCategory)
			{
				// Each matching weapon is loaded and waited on in turn, so the call blocks until
				// every asset has finished loading.
				var op = weaponDescription.Value.AssetReference.LoadAssetAsync<Weapon>();

				op.WaitForCompletion();

				weaponlist.Add(op.Result);

				weaponDescription.Value.AssetReference.ReleaseAsset();
			}
		}
	}

	/// <summary>
	/// Same filtering as GetWeapons, but each load is yielded so the frame is not blocked; the
	/// callback is called once, with the full list, after the last load.
	/// </summary>
	public static IEnumerator GetWeaponsAsync(UnityAction<List<Weapon>> clbk, WeaponCategory weaponCategory = WeaponCategory.None, bool onlyUnlockable = false)
	{
		yield return InitializeAsync();

		List<Weapon> weaponlist = new List<Weapon>();

		if (weaponlist == null)
		{
			weaponlist = new List<Weapon>();
		}
		else
		{
			weaponlist.Clear();
		}

		foreach (var weaponDescription in _instance._dicWeaponReferences)
		{
			if (onlyUnlockable && !weaponDescription.Value.unlockable)
				continue;

			if (weaponCategory == WeaponCategory.None || weaponCategory == weaponDescription.Value.WeaponCategory)
			{
				var op = weaponDescription.Value.AssetReference.LoadAssetAsync<Weapon>();

				yield return op;

				// A failed handle is logged and skipped, so the list can hold fewer weapons than
				// matching entries.
				if (op.IsValid())
					weaponlist.Add(op.Result);
				else
					Debug.LogError("Failed to load weapon, weapon not added to list!");

				weaponDescription.Value.AssetReference.ReleaseAsset();
			}
		}

		clbk(weaponlist);
	}
}

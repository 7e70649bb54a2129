/*
 * Fills a store tab with one entry per weapon of a configured category. The weapons are loaded by
 * a coroutine started in Awake, the LayoutGroup arranges the entries, and optionally the first
 * entry becomes the event system's selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class WeaponStoreTabContent : MonoBehaviour
{
	[SerializeField]
	protected WeaponCategory _weaponCategory;

	[SerializeField]
	protected bool _selectFirst = true;

	[SerializeField]
	protected WeaponUIContainer _purchaseWeaponEntryPrefab;

	private void Awake()
	{
		if (!_purchaseWeaponEntryPrefab)
		{
			Debug.LogWarning("No entry prefab assigned to weaponstore tab content");
			return;
		}

		// A local copy lets the callback select only the first entry without changing the
		// serialized flag.
		bool selectFirstTemp = _selectFirst;
		StartCoroutine(GGWPUNWeaponReferenceManager.GetWeaponsAsync(delegate (List<Weapon> loadedWeapons)
		{
			foreach (Weapon loadedWeapon in loadedWeapons)
			{
				WeaponUIContainer entry = Instantiate(_purchaseWeaponEntryPrefab, transform);
				entry.LinkedWeapon = loadedWeapon;
				entry.gameObject.SetActive(value: true);
				if (selectFirstTemp)
				{
					EventSystem.current.SetSelectedGameObject(entry.gameObject);
					selectFirstTemp = false;
				}
			}
		}, _weaponCategory, true));
	}
}

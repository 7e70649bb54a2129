/*
 * On Start, builds one WeaponToggle for each weapon of the chosen category among all possible
 * versus weapons, parenting them under this layout and registering each with the target toggle
 * collection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LayoutGroup))]
public class VersusWeaponSelector : MonoBehaviour
{
    [SerializeField] protected WeaponToggle _weaponTogglePrefab = null;
    [SerializeField] protected WeaponCategory _toggleCategory = default;

    [Header("UI objects")]
    [SerializeField] protected ToggleCollection _targetToggleCollection = null;

    protected void Start()
    {
        CreateToggleGrid();
    }

    protected void CreateToggleGrid()
    {
        // FindAll returns an empty list when no weapon matches, and then no toggles are created.
        List<Weapon> categoryWeapons = VersusSettingsLibrary.GetAllPossibleWeapons().FindAll(weapon => weapon.Category == _toggleCategory);

        foreach (Weapon weapon in categoryWeapons)
        {
            WeaponToggle createdToggle = Instantiate(_weaponTogglePrefab, transform);
            createdToggle.name = "Toggle " + weapon.name;
            createdToggle.SetWeapon(weapon);

            _targetToggleCollection.RegisterToggleToCollection(createdToggle);
        }
    }
}

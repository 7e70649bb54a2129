/*
 * Shows the current weapon's sprite in this Image, or hides the Image when no weapon is given.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedWeaponImage : WeaponInfoSubcomponent
{
	protected Image _image;

	protected override void Awake() {
		_image = GetComponent<Image>();
		base.Awake();
	}

	protected override void UpdateWeapon(Weapon weapon) {
		if (weapon) {
			_image.enabled = true;
			_image.sprite = weapon.WeaponSprite;
		} else { _image.enabled = false; }
	}
}

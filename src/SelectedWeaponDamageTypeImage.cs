/*
 * Shows the sprite that DamageTypeSprites maps to the current weapon's UIDisplayDamageType. The
 * Image is hidden when no weapon is given.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SelectedWeaponDamageTypeImage : WeaponInfoSubcomponent
{
	public WeaponUIDamagetypeSpriteDictionary DamageTypeSprites = new WeaponUIDamagetypeSpriteDictionary();

	protected Image _image;

	protected override void Awake() {
		_image = GetComponent<Image>();
		base.Awake();
	}

	protected override void UpdateWeapon(Weapon weapon) {
		if (weapon) {
			_image.enabled = true;
			_image.sprite = DamageTypeSprites[weapon.UIDisplayDamageType];
		} else { _image.enabled = false; }
	}
}

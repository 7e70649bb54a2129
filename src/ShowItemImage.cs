/*
 * Sets this object's Image to the given weapon's sprite on each AssignItem call.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ShowItemImage : MonoBehaviour
{
    public void AssignItem(Weapon weapon) {
        GetComponent<Image>().sprite = weapon.WeaponSprite;
    }
}

using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary> UI element telling the player how many shots they have until they have to reload their weapon </summary>
public class AmmoVisualizer : OwnedEntityUI
{
    /// <summary> Should we show how large the current weapon's clip is, a la COD or Battlefield 2042 </summary>
    [Header("Settings"), SerializeField]
    protected bool _showClipSize = false;

    /// <summary> TMP Textbox reference </summary>
    [Header("Scene references"), SerializeField]
    protected TMP_Text _ammoText = null;
    [SerializeField] protected LayoutGroup _clipVisualLayoutGroup = null;
    [SerializeField] protected GameObject _bulletInClipVisual = null;
    [SerializeField] protected GameObject _emptyBulletInClipVisual = null;

    /// <summary> Our weapon manager component </summary>
    protected WeaponManagerComponent _weaponManagerComponent;

    /// <summary> Ammo visaluzer should link to this weapon </summary>
    protected Weapon _linkedWeapon;

    /// <summary>
    /// Set the owner of this ammo visualizer, link.
    /// </summary>
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        // Destroy takes effect at the end of the frame, so setup below still runs for remote
        // players in the meantime.
        if (!owner.IsLocalPlayer)
        {
            Destroy(gameObject);
        }

        // Throw an error and return if an object is not attached
        Owner = owner;

        // At least one display, the text or the clip row, must be assigned; returning here leaves
        // _weaponManagerComponent null, so subclasses that subscribe afterwards must not rely on
        // it.
        if (_ammoText == null && _clipVisualLayoutGroup == null)
        {
            Debug.LogError(owner.name + ": AmmoVisualizer does not have a relevant display assigned in the editor");
            return;
        }
        
        if (_clipVisualLayoutGroup && _bulletInClipVisual == null)
        {
            Debug.LogError("Ammo display " + name + " has a visual layout group linked but no bullet visuals to instantiate");
            return;
        }

        // Delete itself if we don't actually have a weapon manager linked to assign to it
        if (!owner.HasWeaponManagerComponent)
        {
            Debug.LogError(owner.name + ": No WeaponManager to add the visualizer to");
            Destroy(this);
            return;
        }
        _weaponManagerComponent = owner.WeaponManagerComponent;
    }

    /// <summary> Removing our ownership of this ammo visualizer reference </summary>
    public override void UnlinkOwner()
    {
        if (!Owner)
            return;
        _weaponManagerComponent = null;
        base.UnlinkOwner();
    }

    /// <summary> Update the ammo number text </summary>
    protected void UpdateAmmo(int ammoChange, int slot)
    {
        if (_ammoText)
        {
            // AmmoInClip is shown on its own, or as "AmmoInClip/ClipSize" such as "7/30" when the
            // clip size is enabled.
            string clipSize = _linkedWeapon.AmmoInClip.ToString();
            if (_showClipSize)
            {
                clipSize += "/" + _linkedWeapon.ClipSize.ToString();
            }
            _ammoText.text = clipSize;
        }

        if (_clipVisualLayoutGroup && _bulletInClipVisual)
        {
            //Clearing out the past version of the ammo visuals
            foreach(Transform child in _clipVisualLayoutGroup.transform)
            {
                var layoutComp = child.GetComponent<LayoutElement>();
                // Children marked ignoreLayout are decorations and survive the rebuild; every
                // other child is replaced each time.
                if(!layoutComp || !layoutComp.ignoreLayout)
                {
                    Destroy(child.gameObject);
                }
            }

            // Instantiating the new ammo visualization elements
            for (int ammoIndex = 0; ammoIndex < _linkedWeapon.ClipSize; ammoIndex++)
            {
                // There is one visual per clip slot, filled first; with 3 of 5 rounds that gives 3
                // full and 2 empty. Without an empty prefab the row stops after the last full
                // round.
                if (_linkedWeapon.AmmoInClip > ammoIndex)
                {
                    Instantiate(_bulletInClipVisual, _clipVisualLayoutGroup.transform);
                }
                else if (_emptyBulletInClipVisual)
                {
                    Instantiate(_emptyBulletInClipVisual, _clipVisualLayoutGroup.transform);
                } 
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary> Removing this UI element from any of its actions elsewhere </summary>
    private void OnDestroy()
    {
        // Unlinking here removes the subscriptions when the object is destroyed; UnlinkOwner
        // returns early when no owner was set.
        UnlinkOwner();
    }
}

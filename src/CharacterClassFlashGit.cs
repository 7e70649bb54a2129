/*
 * Gives the local owner a chance to get spent ammo back. It subscribes to the first entry of the
 * weapon manager's ammo-changed and weapon-switch events. Each ammo decrease has a
 * ChanceToGenerateBonusAmmo chance to be put back into the clip, which also spawns FX and raises
 * the class component's OnAbilityActivated. A weapon switch sets a flag that swallows the next
 * decrease, and a coroutine clears the flag after one frame.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "Class_FlashGit", menuName = "Custom/Character Classes/Flash Git")]
public class CharacterClassFlashGit : CharacterClassUniversalWaaagh
{
    public FXDescription AmmoRefundFXDescription;
    public float ChanceToGenerateBonusAmmo = 0.4f;
    private bool _blockRefund;

    public override void SetOwner(CoreEntity newOwner)
    {
        base.SetOwner(newOwner);

        // Remote copies return here and never subscribe, so they never roll for refunds.
        if (!newOwner.IsLocal)
        {
            return;
        }

        if (_owner.HasWeaponManagerComponent)
        {
            _owner.WeaponManagerComponent.OnAmmoChanged[0] += RefundAmmo;
            _owner.WeaponManagerComponent.OnSwitchWeapons[0] += BlockRefundForSwap;
        }
    }

    private void BlockRefundForSwap(Weapon oldWeapon, Weapon activeWeapon, int slot)
    {
        // The flag is cleared either by the next ammo decrease or by UnblockRefundAfterSwap one
        // frame later, whichever comes first.
        _blockRefund = true;
        CoroutineAssistant.AssistCoroutine(UnblockRefundAfterSwap());
    }

    private IEnumerator UnblockRefundAfterSwap()
    {
        yield return null;
        _blockRefund = false;
    }

    /// <summary>
    /// Increases and zero changes are ignored, and a pending swap block uses up one decrease.
    /// Physics projectile weapons are skipped. Otherwise, with the default 0.4, a roll below 0.4
    /// refunds: an ammoChange of -1 calls ChangeAmmoInClip(1).
    /// </summary>
    private void RefundAmmo(int ammoChange, int slot)
    {
        if (ammoChange >= 0)
        {
            return;
        }

        if (_blockRefund)
        {
            _blockRefund = false;
            return;
        }
            
        if (_owner.WeaponManagerComponent.GetActiveWeapon(slot).Category == WeaponCategory.PhysicsProjectile)
        {
            return;
        }

        if (Random.Range(0.0f, 1.0f) < ChanceToGenerateBonusAmmo)
        {
            _owner.WeaponManagerComponent.GetActiveWeapon(slot).ChangeAmmoInClip(-ammoChange);
            AmmoRefundFXDescription.SpawnFX(_owner.PivotPosition, Quaternion.identity, Vector2.one);
            if (_owner.HasClassComponent)
            {
                _owner.ClassComponent.OnAbilityActivated?.Invoke();
            }
        }
    }
}

/*
 * Player weapon manager that takes its weapons from the owner's loadout at start and again
 * whenever the loadout changes, re-equipping the initial weapon each time. It also owns an
 * optional weapon wheel window. While the wheel is open, next and previous weapon go to the wheel,
 * and attack presses or starting Waaagh close it instead of attacking. WeaponWheelToggled reports
 * opening and closing to listeners.
 */
using UnityEngine;

public class PlayerWeaponManagerComponent : WeaponManagerComponent
{
    public delegate void WeaponWheelToggleEvent(bool open);
    public WeaponWheelToggleEvent WeaponWheelToggled;
    
    /// <summary>
    /// A non-null window means the wheel is open; Unity's object test treats a destroyed window as
    /// absent.
    /// </summary>
    protected WeaponWheelWindow _weaponWheelWindowInstance;

    protected override void PreStartClient()
    {
        base.PreStartClient();
        // Without an owner or loadout, no weapons are assigned and no events are subscribed.
        if (!Owner || !Owner.Loadout)
        {
            return;
        }

        AssignWeaponLoadOut(Owner.Loadout.WeaponLoadout);

        Owner.Loadout.OnUpdatedWeaponLoadout += UpdateWeaponLoadout;
        Owner.OnPlayerCharacterDied += CloseWeaponWheelOnDeath;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Owner && Owner.Loadout)
        {
            Owner.Loadout.OnUpdatedWeaponLoadout -= UpdateWeaponLoadout;
        }
    }

    public void UpdateWeaponLoadout()
    {
        AssignWeaponLoadOut(Owner.Loadout.WeaponLoadout);
        // Re-equips the initial weapon after each reassignment.
        EquipInitialWeapon();
    }
 
    public override void StartWaaagh()
    {    
        if(_weaponWheelWindowInstance)
        {
            _weaponWheelWindowInstance.Close();
        }
        base.StartWaaagh();
    }
    
    public override void NextWeapon()
    {
        if (_weaponWheelWindowInstance)
        {
            _weaponWheelWindowInstance.NextWeapon();
        }
        else 
        {
            base.NextWeapon();
        }  
    }

    public override void PreviousWeapon()
    {
        if (_weaponWheelWindowInstance)
        {
            _weaponWheelWindowInstance.PreviousWeapon();
        }
        else 
        {
            base.PreviousWeapon();
        }    
    }

    public override void TryRangedAttack(int slot) 
    {   
        // A press made while the wheel is open only closes it; no attack is made.
        if (_weaponWheelWindowInstance) 
        {
            _weaponWheelWindowInstance.Close();
        }

        else
        {
            base.TryRangedAttack(slot);
        } 
        
            
    }

    public override void TryMeleeAttack() 
    {     
        if (_weaponWheelWindowInstance) 
        {
            _weaponWheelWindowInstance.Close();
        }
        
        else
        {
            base.TryMeleeAttack();
        } 
    }

    public override void TryThrowAttack()
    {        
        if (_weaponWheelWindowInstance) 
        {
            _weaponWheelWindowInstance.Close();
        }
        else 
        {
            base.TryThrowAttack();
        }  
    }

    public void ToggleWeaponWheel() 
    {
        if(_weaponWheelWindowInstance)
        {
            _weaponWheelWindowInstance.Close();
            WeaponWheelToggled?.Invoke(false);
        }
        else if(!TriggerIsLocked && EquippedWeapons.Count > 0)
        {
            _weaponWheelWindowInstance = Instantiate(GlobalReferences.WeaponWheelWindowPrefab, CanvasManager.GetCanvasTransform());
            // Hands the owning entity to every IOwnedEntityUI element in the new window.
            foreach (IOwnedEntityUI element in _weaponWheelWindowInstance.GetComponentsInChildren<IOwnedEntityUI>())
            {
                element.SetOwner(CoreEntity);
            }
            WeaponWheelToggled?.Invoke(true);
        }
    }

    public void CloseWeaponWheel() 
    {
        if (_weaponWheelWindowInstance) 
        {
            _weaponWheelWindowInstance.Close();
            WeaponWheelToggled?.Invoke(false);
        }
    }


    /// <summary>
    /// The player argument is unused; it only matches the death event's signature.
    /// </summary>
    protected void CloseWeaponWheelOnDeath(ZENMERENPlayer player)
    {
        CloseWeaponWheel();
    }

}

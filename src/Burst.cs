/*
 * Takes over a weapon's fire requests and turns them into repeated bursts. Each burst raises the
 * start-fire override event, lasts either a set time or a set number of counted OnFire shots, then
 * raises the stop event and pauses. The burst coroutine runs on the owner and restarts itself
 * after each pause unless a stop request was recorded in the shared _stopAfterBurst flag.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Burst")]
public class Burst : WeaponMod
{
    /// <summary>
    /// Takes precedence over the shot count whenever it is positive.
    /// </summary>
    public float BurstTimeLength = -1f;
    public int BurstShotLength = -1;
    public float BurstPauseDuration = 1f;
    private int _shotsLeft;
    bool _stopAfterBurst;

    Coroutine _activeBurstRoutine;

    public override bool OverridesWantFire => true;

    public override void ActivateWeaponModAuthority()
    {
        base.ActivateWeaponModAuthority();
        _shotsLeft = BurstShotLength;
        // Shots are counted only in shot-count mode, and removal at disable uses the same
        // condition so the subscriptions stay paired.
        if(BurstShotLength > 0)
            _ownerWeapon.OnFire += DoShot;


    }

    public override void StartWantToFireOverride()
    {
        base.StartWantToFireOverride();
        // A start request while a burst or its pause is running starts nothing new; it only clears
        // the stop flag so the bursts keep going.
        if(_activeBurstRoutine == null)
        {
            _activeBurstRoutine = _owner.StartCoroutine(HandleBurstRoutine());
        }
        _stopAfterBurst = false;
    }

    public override void StopWantToFireOverride(bool force)
    {
        base.StopWantToFireOverride(force);
        // The running burst still finishes; the flag is read only after the pause.
        _stopAfterBurst = true;
    }

    void DoShot(int slot)
    {
        _shotsLeft--;
    }

    IEnumerator HandleBurstRoutine()
    {

        OnStartWantToFireOverrideEvent?.Invoke();

        if(BurstTimeLength > 0)
        {
            yield return new WaitForSeconds(BurstTimeLength);
        }
        else if (BurstShotLength > 0)
        {
            // Example: with BurstShotLength 3, three OnFire calls bring _shotsLeft from 3 to 0 and
            // end the burst.
            yield return new WaitUntil(() => _shotsLeft <= 0);
        }
        else
        {
            Debug.LogWarning("The burst mod is currently doing nothing");
        }
        _shotsLeft = BurstShotLength;
        OnStopWantToFireOverrideEvent?.Invoke(false);
        yield return new WaitForSeconds(BurstPauseDuration);

        if (_stopAfterBurst)
        {
            _activeBurstRoutine = null;
        }
        else
        {
            // Starts a fresh coroutine and replaces the stored handle, so
            // DisableWeaponModAuthority can always stop the current one.
            _activeBurstRoutine = _owner.StartCoroutine(HandleBurstRoutine());
        }
    }

    public override void DisableWeaponModAuthority()
    {
        base.DisableWeaponModAuthority();
        if (_activeBurstRoutine != null)
        {
            _owner.StopCoroutine(_activeBurstRoutine);
            _activeBurstRoutine = null;
        }

        if (BurstShotLength > 0)
            _ownerWeapon.OnFire -= DoShot;

        OnStopWantToFireOverrideEvent?.Invoke(true);
    }
}

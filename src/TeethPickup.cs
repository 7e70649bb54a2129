/*
 * Collectable that adds _addedAmtOfTeeth to the profile's currency after the base effect and
 * registration.
 */
using UnityEngine;
using FMODUnity;

public class TeethPickup : CollectablePickup
{
    [SerializeField] protected int _addedAmtOfTeeth = 5;

    protected override void DoOnEnterPlayer(CoreEntity entity)
    {
        base.DoOnEnterPlayer(entity);

        ProfileManager.AddCurrency(_addedAmtOfTeeth);
    }
}

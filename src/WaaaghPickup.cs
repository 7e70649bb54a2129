/*
 * Adds _addedWaaaghValue rage and plays the pickup effect on the entering entity. With sharing on,
 * it does so for every player character on its team. It always counts as taken, so it is consumed
 * on first contact.
 */
using FMODUnity;
using UnityEngine;

public class WaaaghPickup : Pickup
{
	[SerializeField] protected float _addedWaaaghValue  = 5;
	[SerializeField] protected bool _shareWaaagh = false;

	protected override bool DoOnEnterPlayer(CoreEntity entity)
	{
		if (_shareWaaagh == true)
		{
			foreach (CoreEntity waaaghTarget in LevelManager.PlayerCharacters)
			{
				if (waaaghTarget.EntityTeam == entity.EntityTeam)
				{
					// The effect spawns at each teammate's pivot but is parented to the entering
					// entity's transform.
					FXOnPickup.SpawnFX(waaaghTarget.PivotPosition, Quaternion.identity, entity.transform);
					waaaghTarget.WaaaghComponent.ChangeRage(_addedWaaaghValue);
				}
			}
		}
		else
		{
			FXOnPickup.SpawnFX(entity.PivotPosition, Quaternion.identity, entity.transform);
			entity.WaaaghComponent.ChangeRage(_addedWaaaghValue);
		}
        return true;
	}
}

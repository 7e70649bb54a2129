/*
 * Heals players who enter the pickup, and decides only on the master client; other clients always
 * report it as not taken. With sharing on, each player character on the entering entity's team
 * below max health gets _addedHealthValue and its own effect. The pickup is then taken if anyone
 * was healed. Without sharing only the entering entity is healed, and at full health the pickup
 * stays in place.
 */
using UnityEngine;
using Photon.Pun;

public class HealthPickup : Pickup
{
	[Header("Health Pickup specific")]
	[SerializeField] private CoreEntity _owner = null;
	[SerializeField] protected bool _shareHealth = false;
	[SerializeField] protected float _addedHealthValue = 5.0f;

	protected override bool DoOnEnterPlayer(CoreEntity entity)
	{
		if (entity == null)
		{
			return false;
		}

        bool returnValue = false;
		if (PhotonNetwork.IsMasterClient == true)
        {
			if (_shareHealth == true)
			{
                // Null entries and other teams are skipped; the entering entity is healed here too
                // if it is listed in PlayerCharacters.
                foreach (CoreEntity potionTarget in LevelManager.PlayerCharacters)
                {
                    if (potionTarget == null || potionTarget.EntityTeam != entity.EntityTeam)
                    {
                        continue;
                    }

                    if (potionTarget.HealthComponent.CurrentHealth >= potionTarget.HealthComponent.MaxHealth)
                    {
                        continue;
                    }

                    if (FXOnPickup != null && FXOnPickup.HasContent())
                    {
                        // The effect spawns at the teammate's pivot but is parented to the
                        // entering entity's transform.
                        FXOnPickup.SpawnFX(potionTarget.PivotPosition, Quaternion.identity, entity.transform);
                    }
                    // Shared heals credit the CoreEntity above this pickup, if any, as source; the
                    // single-target branch passes null.
                    potionTarget.HealthComponent.RegenerateHealth(_addedHealthValue, GetComponentInParent<CoreEntity>());
                    returnValue = true;
                }

                // The failed effect is played only in shared mode; a full entity in the
                // single-target branch gets false with no effect.
                if (returnValue == false && _canPlayFailedFX == true)
                {
					if (FXOnPickupFailed != null && FXOnPickupFailed.HasContent())
					{
						FXOnPickupFailed.SpawnFX(entity.PivotPosition, Quaternion.identity, entity.transform);
					}
					_coroutine = StartCoroutine(FailedTimer());
				}
			}
			else
            {
                if (entity.HealthComponent.CurrentHealth >= entity.HealthComponent.MaxHealth)
                {
                    returnValue = false;
                }
                else
                {
                    if (FXOnPickup != null && FXOnPickup.HasContent())
                    {
                        FXOnPickup.SpawnFX(entity.PivotPosition, Quaternion.identity, entity.transform);
                    }
                    entity.HealthComponent.RegenerateHealth(_addedHealthValue, null);
                    returnValue = true;
                }
            }
		}
        return returnValue;
	}
}

/// <summary>
/// Always counts as taken: spawns FXOnPickup on the entity and adds _addedShieldValue shield only
/// if it has health, so it is consumed either way.
/// </summary>
public class ShieldPickup : Pickup
{
	[UnityEngine.SerializeField] protected float _addedShieldValue  = 5;

	protected override bool DoOnEnterPlayer(CoreEntity entity)
	{
		FXOnPickup.SpawnFX(entity.PivotPosition, UnityEngine.Quaternion.identity, entity.transform);
        if (entity.HasHealthComponent)
        {
            entity.HealthComponent.RegenerateShield(_addedShieldValue);
        }
        return true;
	}
}

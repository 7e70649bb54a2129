/*
 * Counts kills by the registered character where the victim's last damaged proxy is a weak point;
 * victims lacking health or animation components are skipped.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HeadshotStatitem", menuName = "Custom/Stats/Headshot stat")]
public class HeadshotStatitem : StatItem
{
	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		player.OnKill += OnKill;
	}

	private void OnKill(CoreEntity context, CoreEntity killedEntity, int weaponHash)
	{
		if (!killedEntity || !killedEntity.HasHealthComponent || !killedEntity.HasAnimationComponent)
		{
			return;
		}

		HealthComponentProxy proxy = killedEntity.HealthComponent.LastDamagedProxy;
		if (proxy && proxy.WeakPoint)
		{
			IncreaseStat(1);
		}
	}
}

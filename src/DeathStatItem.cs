/*
 * Counts deaths of each registered character, filtered by game mode: every death event passes
 * GameModeCheck, which maps the filter setting to the versus flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DeathStat", menuName = "Custom/Stats/Death stat")]
public class DeathStatItem : StatItem
{
	[SerializeField]
	protected GameModeFilterSetting _gameModeFilter;

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		player.HealthComponent.OnDeathEvent += OnDeath;
	}

	private void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
	{
		if (!GameModeCheck())
		{
			return;
		}

		IncreaseStat(1);
	}

	private bool GameModeCheck()
	{
		switch (_gameModeFilter)
		{
			case GameModeFilterSetting.All:
				return true;

			case GameModeFilterSetting.Campaign:
				// Campaign means any mode that is not versus.
				return !GameSettings.IsVersus;

			case GameModeFilterSetting.Versus:
				return GameSettings.IsVersus;

			// Unknown filter values count like All.
			default:
				return true;
		}
	}
}

/*
 * Kills the entity through its health component with the chosen damage type, or else destroys it
 * over the network, then finishes.
 */
namespace ZENMEREN.PlayMaker
{
	using HutongGames.PlayMaker;

	[ActionCategory(ActionCategory.Logic)]
	public class KillEntityAction : AbstractEntityAction<CoreEntity>
	{
		public EDamageType KillingDamageType;


		protected override void OnValidatedEnter()
		{
			if(_component.HasHealthComponent)
			{
				_component.HealthComponent.Kill(KillingDamageType);
			}
			else
			{
				_component.NetworkedDestroy();
			}

			Finish();
		}
	}
}

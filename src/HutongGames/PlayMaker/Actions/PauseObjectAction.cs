namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Level )]
	public class PauseObjectAction : FsmStateAction
	{
		public FsmGameObject[] Targets = new FsmGameObject[1];

		public override void OnEnter()
		{
			base.OnEnter();

			foreach ( FsmGameObject target in Targets )
			{
				// Empty slots and unassigned variables are skipped. Targets without a
				// ZENMERENNetworkBehaviour are ignored.
				if ( target == null || target.Value == null )
					continue;

				target.Value.GetComponent<ZENMERENNetworkBehaviour>()?.Pause();
			}

			Finish();
		}
	}
}

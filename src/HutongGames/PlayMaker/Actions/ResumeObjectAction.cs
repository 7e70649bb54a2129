namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Level )]
	public class ResumeObjectAction : FsmStateAction
	{
		public FsmGameObject[] Targets = new FsmGameObject[1];

		public override void OnEnter()
		{
			base.OnEnter();

			foreach ( FsmGameObject target in Targets )
			{
				// Empty slots are skipped, and so are targets without a ZENMERENNetworkBehaviour.
				if ( target == null || target.Value == null )
					continue;

				target.Value.GetComponent<ZENMERENNetworkBehaviour>()?.Resume();
			}

			Finish();
		}
	}
}

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will store the current movement speed of this entity in the MovementSpeed variable on enter.
	/// </summary>
	[ActionCategory("Entity/MovementController")]
	public class GetMovementSpeed : AbstractEntityAction<MovementController>
	{
		public FsmFloat MovementSpeed;

		public override void Reset()
		{
			base.Reset();
			MovementSpeed = 0f;
		}

		protected override void OnValidatedEnter()
		{
			// Reads the base MoveSpeed, so modifiers added by ChangeMovementSpeed are not
			// reflected here.
			MovementSpeed.Value = _component.MoveSpeed;
		}
	}
}

/*
 * Waits for a Checkpoint component to report activation, then sends EventOnActivation and
 * finishes. OnEnter finds the target object and subscribes to the checkpoint's activation event,
 * and OnExit removes that subscription. If the checkpoint is already activated and CheckOnEnter is
 * set, the event fires at once.
 */
namespace HutongGames.PlayMaker.Actions
{

public class CheckpointActivatedAction : FsmStateAction
{
	[Tooltip("The checkpoint to fire the event from when activated")]
	[ObjectType(typeof(Checkpoint))]
	public FsmOwnerDefault Checkpoint;

	[Tooltip("The event to send when the checkpoint was activated")]
	public FsmEvent EventOnActivation;

	public FsmBool CheckOnEnter = false;

	protected Checkpoint _checkpoint;

	public override void OnEnter()
	{
		UnityEngine.GameObject gameObject = ((Checkpoint.OwnerOption == OwnerDefaultOption.UseOwner) ? base.Fsm.GetOwnerDefaultTarget(Checkpoint) : Checkpoint.GameObject.Value);
		if (gameObject == null || gameObject.GetComponent<Checkpoint>() == null)
		{
			UnityEngine.Debug.LogWarning("No checkpoint found, will call activated immediately!");
			// With no target object or no Checkpoint component the event fires straight away; -1
			// stands in for the id, which Activate does not read.
			Activate(-1);
			return;
		}
		_checkpoint = gameObject.GetComponent<Checkpoint>();
		if (_checkpoint.Activated && CheckOnEnter.Value)
		{
			Activate(_checkpoint.CheckpointUniqueId);
		}
		else
		{
			_checkpoint.OnActivatedCheckpoint += Activate;
		}
	}

	public override void OnExit()
	{
		if (_checkpoint != null)
		{
			// Unsubscribing keeps a later activation from sending an event after this state has
			// been left.
			_checkpoint.OnActivatedCheckpoint -= Activate;
		}
	}

	public void Activate(int checkpointId)
	{
		base.Fsm.Event(EventOnActivation);
		Finish();
	}
}
}

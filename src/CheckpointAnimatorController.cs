using UnityEngine;

[RequireComponent(typeof(Checkpoint))]
public class CheckpointAnimatorController : MonoBehaviour
{
	public string CheckpointBoolParameterName = "CheckpointActive";

	Checkpoint _checkpoint;

	Animator _animator;

	void Awake()
    {
		_checkpoint = GetComponent<Checkpoint>();
		_animator = GetComponent<Animator>();
		if(!_animator)
        {
			_animator = GetComponentInChildren<Animator>();
        }

		if (!_animator)
        {
			return;
        }

		// An activated checkpoint is shown as active straight away; otherwise the animator waits for
		// the activation event.
		if(_checkpoint.Activated)
        {
			_animator.SetBool(CheckpointBoolParameterName, true);
		}
        else
        {
			_checkpoint.OnActivatedCheckpoint += (int id) => { _animator.SetBool(CheckpointBoolParameterName, true); };
        }
    }
}

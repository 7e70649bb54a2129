/*
 * Base class for projectile actions. OnEnter resolves the target GameObject, fetches its
 * ProjectileComponent into _projectile and only then calls the subclass's OnValidatedEnter. A
 * missing object or component logs a warning and finishes the action instead. The
 * missing-component warning is skipped when the FSM has a template.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	public abstract class ProjectileAction : FsmStateAction {
		/// <summary>
		/// The entity to reference.
		/// </summary>
		[DisplayOrder(0), RequiredField]
		[Tooltip("The entity to reference")]
		[UIHint(UIHint.Variable)]
		public FsmOwnerDefault TargetProjectile;

		protected ProjectileComponent _projectile;

		public override void OnEnter()
		{
			base.OnEnter();
			GameObject targetObject = Fsm.GetOwnerDefaultTarget (TargetProjectile);

			if (targetObject == null) {
				Debug.LogWarning ("No core entity found, finishing action on " + Fsm.Name);

				Finish ();
				return;
			}

			_projectile = targetObject.GetComponent<ProjectileComponent>();

			if (!_projectile) {
				if (Fsm.Template == null) {
					Debug.LogWarning ("No _projectile found, finishing action on " + Fsm.Name);
				}

				Finish ();
				return;
			}

			OnValidatedEnter();
		}

		protected abstract void OnValidatedEnter();
	}
}

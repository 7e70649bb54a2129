using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {

    /// <summary>
    /// Removes a physics modifier from the character (RemovePhysicsModifier).
    /// </summary>
    [ActionCategory(ActionCategory.Physics)]
    public class RemovePhysicsModifierAction : FsmStateAction {
        /// <summary>
        /// Targeted entity that needs to remove the physics modifier.
        /// </summary>
        [Tooltip("The target entity to remove the physics modifier of")]
        public FsmGameObject[] Entities = new FsmGameObject[1];

        /// <summary>
        /// Removes the physics modifier registered under this FSM component from every listed
        /// entity.
        /// </summary>
        public override void OnEnter() {
            base.OnEnter();

            foreach (FsmGameObject fsmGameObject in Entities) {
                // Each entry needs a set Value; entities without a physics component are skipped.
                CoreEntity coreEntity = fsmGameObject.Value.GetComponent<CoreEntity>();
                if (coreEntity == null || !coreEntity.HasPhysicsComponent) continue;

                coreEntity.PhysicsComponent.RemovePhysicsModifier(Fsm.FsmComponent);
            }

            Finish();
        }
    }
}

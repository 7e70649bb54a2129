/*
 * Checks whether the entity's AimingComponent faces a target object along the x axis and sends
 * EventOnTrue or EventOnFalse. The check runs on enter. Without EveryFrame the action then
 * finishes; with it, the action stays active and OnUpdate repeats the check.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.StateMachine)]
    public class IsFacingEntityAction : AbstractEntityAction<AimingComponent>
    {
        public FsmGameObject TargetEntity;
        public FsmBool EveryFrame = false;
        public FsmEvent EventOnTrue;
        public FsmEvent EventOnFalse;

        protected override void OnValidatedEnter()
        {
            IsFacing();
            if (!EveryFrame.Value)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            IsFacing();
        }

        protected void IsFacing()
        {
            // With no target set, no event is sent at all.
            if (TargetEntity == null || TargetEntity.Value == null)
            {
                return;
            }

            if (!_component) return;

            Vector2 target = (Vector2)TargetEntity.Value.transform.position;

            // The target must lie strictly on the side the facing sign points to. For example,
            // facing 1 at x 2 with the target at x 5 is true, but a target at x 2 is false, and a
            // facing of 0 never counts as facing.
            bool isFacing = (_component.FacingDirection > 0f && target.x > _component.transform.position.x ||
                             _component.FacingDirection < 0f && target.x < _component.transform.position.x);

            if (isFacing)
            {
                if (EventOnTrue != null)
                {
                    Fsm.Event(EventOnTrue);
                }
            }
            else
            {
                if (EventOnFalse != null)
                {
                    Fsm.Event(EventOnFalse);
                }
            }
        }
    }
}

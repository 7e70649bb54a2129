using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This action teleports the Entity.
    /// The position in the vector2 target is world position, not a direction
    /// </summary>
    public class TeleportEntityAction : AbstractEntityAction<ZENMERENTransformView>
    {
        public FsmGameObject Target;
        public FsmVector2 TargetPosition;
        public FsmBool NegateVelocity;
        public override void Reset()
        {
            base.Reset();
            Target = null;
            TargetPosition = Vector2.zero;
            // Passed to every Teleport call, so by default each teleport is made with
            // NegateVelocity set.
            NegateVelocity = true;
        }

        protected override void OnValidatedEnter()
        {
            // If the objects are valid then move directly to it, otherwise move to the set position (even if these
            // values it's 0,0
            if (Target.Value)
            {
                // A set Target takes precedence, and TargetPosition is then ignored.
                _component.Teleport(Target.Value.transform.position, NegateVelocity.Value);
            }
            else if (TargetPosition != null)
            {
                // With no Target, the stored world position is used, so the Reset default sends
                // the entity to the origin.
                _component.Teleport(TargetPosition.Value, NegateVelocity.Value);
            }
            Finish();
        }
    }
}

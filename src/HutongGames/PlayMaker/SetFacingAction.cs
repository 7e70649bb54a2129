/*
 * Makes the entity's AimingComponent face left or right on entering the state, then finishes. It
 * flips the aim only when the current facing sign points the other way, so it never flips twice.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.StateMachine)]
    public class SetFacingAction : AbstractEntityAction<AimingComponent>
    {
        public StartingFacingDirection FacingDirection = StartingFacingDirection.Right;

        protected override void OnValidatedEnter()
        {
            switch (FacingDirection)
            {
                case StartingFacingDirection.Left:
                    // A facing of exactly 0 is not flipped in either case.
                    if (_component.FacingDirection > 0f)
                    {
                        _component.FlipAimDirection();
                    }
                    break;
                case StartingFacingDirection.Right:
                    if(_component.FacingDirection < 0f)
                    {
                        _component.FlipAimDirection();
                    }
                    break;
            }
            Finish();     
        }
    }
}

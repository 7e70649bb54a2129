/*
 * Drives a MovementController's crouch input from an FSM state: on enter it presses or releases
 * crouch and copies the resulting IsCrouching into an output variable. It then either finishes at
 * once or, with RevertOnFinish, stays active so that OnExit sends the opposite input when the
 * state is left.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Animation)]
    public class DoCrouch : AbstractEntityAction<MovementController>
    {
        [Tooltip("If false this will make you crouch, if true it will make you stand up")]
        public FsmBool Crouch;
        public FsmBool RevertOnFinish;

        [Tooltip("OUTPUT: In this fsm var you can save the crouching state")]
        public FsmBool SaveCrouchingState;

        protected override void OnValidatedEnter()
        {
            // An entity that cannot crouch ends the action without sending any input or writing
            // the output.
            if (!_component.CanCrouch)
            {
                Finish();

                return;
            }

            // Crouching
            if (Crouch.Value)
            {
                _component.OnCrouchInputDown();
            }
            else
            {
                _component.OnCrouchInputUp();
            }

            SaveCrouchingState.Value = _component.IsCrouching;

            if(!RevertOnFinish.Value)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            // Mirrors the enter branch: a true Crouch now releases crouch, and a false one presses
            // it.
            if (RevertOnFinish.Value)
            {
                // Crouching
                if (Crouch.Value)
                {
                    _component.OnCrouchInputUp();
                }
                else
                {
                    _component.OnCrouchInputDown();
                }

                SaveCrouchingState.Value = _component.IsCrouching;
            }
        }
    }
}

/*
 * Feeds scripted movement input into an entity's MovementController: direction, jump, crouch start
 * and stop, and the shoulder bash dash. Each action calls the controller from OnValidatedEnter
 * using the _component that AbstractEntityAction provides. Most finish right away. Directional
 * input is sent again every update, and crouch can be held until the state exits.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.ActionGames)]
    public class DirectionalInputAction : AbstractEntityAction<MovementController>
    {
        public FsmVector2 Input = Vector2.zero;

        /// <summary>
        /// Sending Input again each frame keeps the controller moving while the state is active and
        /// picks up changes to the variable; this action does not call Finish itself.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            _component.SetDirectionalInput(Input.Value);
        }

        protected override void OnValidatedEnter()
        {
            _component.SetDirectionalInput(Input.Value);
        }
    }

    [ActionCategory(ActionCategory.ActionGames)]
    public class JumpInputAction : AbstractEntityAction<MovementController>
    {
        public FsmFloat Height = 0f;

        protected override void OnValidatedEnter()
        {
            // Height is passed straight to the controller, and the action finishes after this
            // single jump request.
            _component.Jump(Height.Value);
            Finish();
        }
    }

    [ActionCategory(ActionCategory.ActionGames)]
    public class CrouchInputAction : AbstractEntityAction<MovementController>
    {
        public FsmBool StopCrouchOnExit = true;

        protected override void OnValidatedEnter()
        {
            // With StopCrouchOnExit off, the action finishes at once. OnExit releases crouch only
            // when the flag is on.
            _component.OnCrouchInputDown();
            if (StopCrouchOnExit.Value == false)
                Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            // The check skips the release when no controller is held or it has been destroyed, so
            // leaving the state cannot reach a missing component.
            if (_component && StopCrouchOnExit.Value)
                _component.OnCrouchInputUp();
        }
    }

    [ActionCategory(ActionCategory.ActionGames)]
    public class StopCrouchInputAction : AbstractEntityAction<MovementController>
    {
        protected override void OnValidatedEnter()
        {
            _component.OnCrouchInputUp();
            Finish();
        }
    }


    [ActionCategory(ActionCategory.ActionGames)]
    public class DashInputAction : AbstractEntityAction<MovementController>
    {
        protected override void OnValidatedEnter()
        {
            _component.OnShoulderBashInputTriggered();
            Finish();
        }
    }
}

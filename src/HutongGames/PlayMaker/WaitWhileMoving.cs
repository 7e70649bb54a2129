/*
 * Watches the pathfinder's MovingToTarget flag and sends EventOnChange, then finishes, once the
 * flag equals TargetValue. While waiting, it aims the entity along its directional input.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class WaitWhileMoving : AbstractEntityAction<PathfinderComponent>
    {
        public bool WaitUntilValuesAreNotEqual = true;
        public bool TargetValue;
        public bool AimAtMoveDirection = true;
        
        /// <summary>
        /// Set when entry finds the flag already at TargetValue with WaitUntilValuesAreNotEqual on.
        /// The flag must then differ once before a match counts.
        /// </summary>
        protected bool _wasEqual;
        
        public FsmEvent EventOnChange;

        protected override void OnValidatedEnter()
        {
            if (_component.MovingToTarget == TargetValue)
            {
                if (!WaitUntilValuesAreNotEqual)
                {
                    // Already matching and not asked to wait: fire at once, so OnUpdate never
                    // runs.
                    Fsm.Event(EventOnChange);
                    Finish();
                }
                else
                {
                    _wasEqual = true;
                }
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            
            // For example, with TargetValue false and the entity idle at entry, the event fires
            // only after it starts moving and then stops.
            if (!_wasEqual && _component.MovingToTarget == TargetValue)
            {
                Fsm.Event(EventOnChange);
                Finish();
                return;
            }

            if (_wasEqual && _component.MovingToTarget != TargetValue)
            {
                _wasEqual = false;
            }

            if (_component.HasAimingComponent && _component.MovementController.DirectionalInput != Vector2.zero)
            {
                // The aim point is the sense position plus the raw input, so its distance follows
                // the input's length.
                _component.AimingComponent.AimAtTarget(_component.AimingComponent.SensePosition + _component.MovementController.DirectionalInput, 0, false);
            }
        }
    }
}

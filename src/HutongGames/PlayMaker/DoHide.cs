/*
 * Starts or stops hiding on the owner's MovementController, and starting also moves the owner onto
 * the nearest grid node, dropped onto any floor found within one unit below. The resulting
 * IsHiding is written to an output variable. With RevertOnFinish the action stays active so that
 * OnExit reverses the change.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Animation)]
    public class DoHide : AbstractEntityAction<MovementController>
    {
        [Tooltip("If false this will make you crouch, if true it will make you stand up")]
        public FsmBool Hide;
        public FsmBool RevertOnFinish;

        [Tooltip("OUTPUT: In this fsm var you can save the crouching state")]
        public FsmBool SaveHidingState;

        protected override void OnValidatedEnter()
        {
            if(Hide.Value)
            {
                _component.StartHiding();

                // The position comes from the grid node closest to the owner, not from the owner
                // itself. Example: a nearest node at (3, 2.5) with floor at y 2 gives a hit point
                // near (3, 2), while floor more than one unit down leaves the node position.
                UnityEngine.Vector2 teleportPosition = GridManager.GetClosestNode((UnityEngine.Vector2)_owner.transform.position).Position;
                
                // Set Hiding Teleport Position on to the floor
                UnityEngine.RaycastHit2D floorRaycast = UnityEngine.Physics2D.Raycast(teleportPosition, UnityEngine.Vector2.down, 1.0f, PhysicsDefines.GetFloorLayerMask());

                if(floorRaycast)
                {
                    teleportPosition = floorRaycast.point;
                }

              

                if (_component.HasPhysicsComponent)
                {
                    _component.PhysicsComponent.Teleport(teleportPosition, true);
                }
                else
                {
                    _owner.transform.position = teleportPosition;
                }
            }
            else
            {
                _component.TryStopHiding();
            }

            SaveHidingState.Value = _component.IsHiding;

            if (!RevertOnFinish.Value)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            if (RevertOnFinish.Value)
            {
                if (Hide.Value)
                {
                    _component.TryStopHiding();
                }
                else
                {
                    _component.StartHiding();
                    // Reverting into hiding only snaps to the grid node, without the floor raycast
                    // or the physics teleport used on enter.
                    _owner.transform.position = GridManager.GetClosestNode((UnityEngine.Vector2)_owner.transform.position).Position;
                }

                SaveHidingState.Value = _component.IsHiding;
            }

        }
    }
}

/*
 * Casts a ray straight down from PositionToProject, up to MaxDistance, against the floor layer
 * mask. On a hit, it stores the hit point in OUTProjectedPosition and finishes. On a miss, it
 * finishes at once unless DoUntilHit is set, in which case OnUpdate repeats the cast every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;


// This action finds the relevant terrain and casts the position of a gameobject to it.
namespace HutongGames.PlayMaker.Actions
{
    public class ProjectPositionOnGrid : FsmStateAction
    {
        public FsmOwnerDefault GameObjectToProject;
        public FsmVector2 PositionToProject;
        public FsmFloat MaxDistance = 100;
        public FsmVector2 OUTProjectedPosition;

        public FsmBool DoUntilHit;
      
        public override void OnEnter()
        {
            base.OnEnter();

            GameObject go = Fsm.GetOwnerDefaultTarget(GameObjectToProject);
            if (go != null)
            {
                // The object's position is read only on entry, so retries cast from the same point
                // even if the object moves.
                PositionToProject.Value = go.transform.position;
            }
            DoCast();
            
            
        }
        
        public override void OnUpdate()
        {
            base.OnUpdate();
            
            DoCast();
        }

        public void DoCast()
        {
            RaycastHit2D hit = Physics2D.Raycast(PositionToProject.Value, Vector2.down, MaxDistance.Value,
                PhysicsDefines.GetFloorLayerMask());
            
            // Example: starting at (3,10) with a floor at y=2 and MaxDistance 100, the hit point
            // is (3,2).
            if (hit)
            {
                OUTProjectedPosition.Value = hit.point;
                Finish();
                return;
            }

            // A miss leaves OUTProjectedPosition unchanged.
            if (!DoUntilHit.Value)
            {
                Finish();
            }
        }
        
        
    }
}

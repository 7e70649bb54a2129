/*
 * Sets the GameCamera ignore-constraint flag to IgnoreCameraContraint on state entry and finishes
 * at once. When the state is left and ResetIgnoreCameraContraintsOnExit is true, it writes the
 * opposite of that configured value, not the value the camera held before.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Camera)]
    public class IgnoreCameraConstraintAction : FsmStateAction
    {
        public FsmBool IgnoreCameraContraint;
        public FsmBool ResetIgnoreCameraContraintsOnExit;
        
        public override void OnEnter()
        {
            base.OnEnter();

            GameCamera.SetIgnoreCameraConstraint(IgnoreCameraContraint.Value);
            Finish();
            
        }
        
        public override void OnExit()
        {
            base.OnExit();
            
            // Example: IgnoreCameraContraint true gives true on entry and false on exit, even if
            // the camera was already true before entry.
            if (ResetIgnoreCameraContraintsOnExit.Value)
                GameCamera.SetIgnoreCameraConstraint(!IgnoreCameraContraint.Value);
        }
    }
}

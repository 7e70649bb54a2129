/*
 * Sets the GameCamera ignore-player-position flag to IgnorePlayerPosition on entry and finishes
 * immediately. On state exit, if ResetIgnorePlayerPositionOnExit is true, it writes the inverse of
 * the configured value, not the camera's earlier value.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
            
    [ActionCategory(ActionCategory.Camera)]
    public class IgnorePlayerPositionAction : FsmStateAction
    {
        public FsmBool IgnorePlayerPosition;
        public FsmBool ResetIgnorePlayerPositionOnExit;
        
        public override void OnEnter()
        {
            base.OnEnter();

            GameCamera.SetIgnorePlayerPosition(IgnorePlayerPosition.Value);
            Finish();

        }
        
        public override void OnExit()
        {
            base.OnExit();
            
            // Example: IgnorePlayerPosition false sets false on entry and true on exit.
            if (ResetIgnorePlayerPositionOnExit.Value)
                GameCamera.SetIgnorePlayerPosition(!IgnorePlayerPosition.Value);
        }
    }
}

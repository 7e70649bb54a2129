/*
 * Calls FadeOutLevelMask on the LevelMask of each listed object on entering the state, then
 * finishes. Entries whose object is unset, or that have no LevelMask, are skipped.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.StateMachine)]
    public class FadeOutLevelMaskAction : FsmStateAction
    {
        public FsmGameObject[] LevelMasks = new FsmGameObject[1];

        public override void OnEnter()
        {
            base.OnEnter();

            foreach (FsmGameObject levelMask in LevelMasks)
            {
                // The Unity bool conversion treats unset or destroyed objects as false.
                if (levelMask.Value)
                {
                    var levelMaskComponent = levelMask.Value.GetComponent<LevelMask>();
                    if(levelMaskComponent == null)
                    {
                        continue;
                    }
                    levelMaskComponent.FadeOutLevelMask();
                }
            }
            Finish();
        }
    }
}

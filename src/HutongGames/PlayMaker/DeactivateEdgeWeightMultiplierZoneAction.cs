/*
 * Switches off each listed EdgeWeightMultiplierZone on entering the state, then finishes. A zone
 * is toggled only while Active is true, so a zone that is already inactive is never toggled.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("ZENMEREN/Grid")]
    public class DeactivateEdgeWeightMultiplierZoneAction : FsmStateAction
    {
        [Tooltip("The target edge weight multiplier zone objects")]
        public FsmGameObject[] TargetEdgeWeightZones = new FsmGameObject[1];

        public override void OnEnter()
        {
            base.OnEnter();

            foreach (FsmGameObject target in TargetEdgeWeightZones)
            {
                // Empty array slots and slots with no object are skipped.
                if (target == null || target.Value == null)
                {
                    continue;
                }
                var edgeWeightZone = target.Value.GetComponent<EdgeWeightMultiplierZone>();
                if (edgeWeightZone && edgeWeightZone.Active)
                {
                    edgeWeightZone.ToggleMultiplier();
                }
            }
            Finish();
        }
    }
}

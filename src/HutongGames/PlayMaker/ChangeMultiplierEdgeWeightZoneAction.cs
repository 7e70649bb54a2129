/*
 * Writes one multiplier value into the EdgeWeightMultiplierZone component of each listed object on
 * entering the state, then finishes. Objects without that component are passed over.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("ZENMEREN/Grid")]
    public class ChangeMultiplierEdgeWeightZoneAction : FsmStateAction
    {
        [Tooltip("The target danger edge objects")]
        public FsmGameObject[] TargetEdgeWeightZones = new FsmGameObject[1];
        /// <summary>
        /// Defaults to 0 through the implicit conversion from float.
        /// </summary>
        public FsmFloat NewMultiplier = 0;

        public override void OnEnter()
        {
            base.OnEnter();

            foreach (FsmGameObject edgeObject in TargetEdgeWeightZones)
            {
                // An array entry with no object assigned is skipped.
                if (edgeObject == null || edgeObject.Value == null) continue;
                EdgeWeightMultiplierZone edgeWeightZone = edgeObject.Value.GetComponent<EdgeWeightMultiplierZone>();
                if (edgeWeightZone) {
                    // Every zone found receives the same value.
                    edgeWeightZone.Multiplier = NewMultiplier.Value;
                }
            }
            Finish();
        }
    }
}

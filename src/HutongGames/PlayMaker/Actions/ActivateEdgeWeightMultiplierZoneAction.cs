/*
 * Turns on every assigned edge weight multiplier zone when the state is entered. When
 * DeactiveOnExit is set, it turns them off again when the state exits. Both passes skip empty
 * slots and objects without the zone component.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("ZENMEREN/Grid")]
    public class ActivateEdgeWeightMultiplierZoneAction : FsmStateAction
    {
        [Tooltip("The target danger edge objects")]
        public FsmGameObject[] TargetEdgeWeightZones = new FsmGameObject[1];

        public FsmBool DeactiveOnExit = true;

        public override void OnEnter()
        {
            base.OnEnter();
            foreach (var ezw in TargetEdgeWeightZones)
            {
                if (ezw != null && ezw.Value)
                {
                    var comp = ezw.Value.GetComponent<EdgeWeightMultiplierZone>();
                    // ToggleMultiplier flips the zone's state, so the Active check keeps a zone
                    // that is already on from being switched off.
                    if (comp && !comp.Active)
                    {
                        comp.ToggleMultiplier();
                    }
                }
            }
            this.Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            if (!DeactiveOnExit.Value)
            {
                return;
            }

            foreach (var ezw in TargetEdgeWeightZones)
            {
                if (ezw == null || !ezw.Value)
                    continue;
                var comp = ezw.Value.GetComponent<EdgeWeightMultiplierZone>();
                // Only zones that are still active are toggled, mirroring the check made on entry.
                if (comp && comp.Active)
                {
                    comp.ToggleMultiplier();
                }
            }
        }
    }
}

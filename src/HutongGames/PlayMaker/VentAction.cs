/*
 * Base for vent actions. After the entity and its T component are validated, it resolves a
 * VentEntrance from VentObject and finishes early when none is found. It logs a warning only when
 * VentObject is empty. Otherwise it hands control to OnValidatedEnterVent with _vent set.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker { 
    public abstract class VentAction<T> : AbstractEntityAction<T> where T : EntitySubComponent
    {
        public FsmGameObject VentObject;
        protected VentEntrance _vent;
        protected Vector2 VentEntraceOffset = new Vector2(2, 0);


        protected override void OnValidatedEnter()
        {
            if (VentObject.Value == null)
            {
                Debug.LogWarning("VentObject.Value is null");
                Finish();
                return;
            }
            _vent = VentObject.Value.GetComponent<VentEntrance>();
            if (!_vent)
            {
                Finish();
                return;
            }
            OnValidatedEnterVent();
        }

        protected abstract void OnValidatedEnterVent();
    }
}

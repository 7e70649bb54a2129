/*
 * Copies the component's current health into Out_HealthValue and sends Equal, LessThan or
 * GreaterThan by comparing it with HealthCompareValue, once on validated entry and, when
 * EveryFrame is set, again on every update.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class HealthValueCompare : AbstractEntityAction<HealthComponent>
    {
        [Title("Compare Value")]
        public FsmFloat HealthCompareValue;

        [Title("Events")]
        [Tooltip("Event sent if CurrentHealth equals HealthCompareValue")]
        public FsmEvent Equal;
        [Tooltip("Event sent if CurrentHealth is less than HealthCompareValue")]
        public FsmEvent LessThan;
        [Tooltip("Event sent if CurrentHealth is greater than HealthCompareValue")]
        public FsmEvent GreaterThan;

        [Title("Output")] public FsmFloat Out_HealthValue;
        
        public bool EveryFrame;

        protected override void OnValidatedEnter()
        {
            GetHealth();
            DoCompare();
            
            // Without EveryFrame the action ends after this single check.
            if (!EveryFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            GetHealth();
            DoCompare();
        }

        protected void GetHealth()
        {
            Out_HealthValue.Value = _component.CurrentHealth;
        }

        protected void DoCompare()
        {
            // Uses exact float equality, so 49.999 against 50 sends LessThan, not Equal; the
            // checks stop at the first match, and a NaN value matches none and sends nothing.
            if (_component.CurrentHealth == HealthCompareValue.Value)
            {
                Fsm.Event(Equal);
                return;
            }
            
            if (_component.CurrentHealth < HealthCompareValue.Value)
            {
                Fsm.Event(LessThan);
                return;
            }
            
            if (_component.CurrentHealth > HealthCompareValue.Value)
            {
                Fsm.Event(GreaterThan);
                return;
            }
        }
    }
}

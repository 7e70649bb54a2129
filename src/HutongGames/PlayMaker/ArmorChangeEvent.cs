/*
 * Turns HealthComponent armor changes into an FSM event: the handler attached on validated entry
 * stores the previous and new armor and then fires SendEventOnChange, and exiting removes the
 * handler.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class ArmorChangeEvent : AbstractEntityAction<HealthComponent>
    {
        [Tooltip("Event to send if entity armor changed")]
        public FsmEvent SendEventOnChange;
        [Tooltip("Store the prev armor value")]
        public FsmInt PrevArmorValue;
        [Tooltip("Store the new armor value")]
        public FsmInt NewArmorValue;

        protected override void OnValidatedEnter()
        {
            _component.OnArmorValueChangedEvent += OnArmorValueChanged;
        }

        public void OnArmorValueChanged(HealthComponent context, CoreEntity source, int previousArmor, int newArmor)
        {
            // Both values are written before the event fires, so the state it leads to can already
            // read them.
            PrevArmorValue.Value = previousArmor;
            NewArmorValue.Value = newArmor;
            Fsm.Event(SendEventOnChange);
        }

        public override void OnExit()
        {
            // Unity's overloaded bool test skips unsubscribing once the component has been
            // destroyed.
            if(_component)
                _component.OnArmorValueChangedEvent -= OnArmorValueChanged;
        }
    }
}

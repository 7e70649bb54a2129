/*
 * Bridges a HealthComponent's damage, health-change and death events into FSM events, copying old
 * and new health, the attacker and a weak-point flag into outputs before each send. Changes whose
 * size is below MinimumChangeToFireEvent are ignored, and so is non-interrupting damage while
 * IgnoreDamageIfNotInterupting is set, which Reset makes the default. The three handlers are
 * attached on validated entry and detached on exit.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class HealthChangeAction : AbstractEntityAction<HealthComponent>
    {
        [ActionSection("Events")]
        [Tooltip("Event to send if entity health changed")]
        public FsmEvent SendEventOnChange;
        [Tooltip("Event to send if entity took damage")]
        public FsmEvent SendEventOnTakeDamage;
        public FsmBool IgnoreDamageIfNotInterupting;
        [Tooltip("Event to send if entity has died")]
        public FsmEvent SendEventOnDeath;
        [Tooltip("Event to trigger if we took damage to the weakpoint")]
        public FsmEvent SendEventOnHitWeakPoint;

        [ActionSection("Output")]
        [Tooltip("Store the prev health value")]
        public FsmFloat PrevHealth;
        [Tooltip("Store the prev health value")]
        public FsmFloat NewHealth;
        public FsmGameObject OUT_Attacker;

        [ActionSection("Settings")]
        public FsmFloat MinimumChangeToFireEvent;
        [Tooltip("Store some additional information about the region hit")]
        public FsmBool HitWeakPoint;
        public override void Reset()
        {
            base.Reset();
            // By default, damage flagged as not interrupting sends no event.
            IgnoreDamageIfNotInterupting = true;
        }

        protected override void OnValidatedEnter()
        {
            _component.OnTakeDamageEvent += OnTakeDamage;
            _component.OnHealthChangedEvent += OnChangeHealth;
            _component.OnDeathEvent += OnDeath;
        }

        void OnChangeHealth(HealthComponent context, CoreEntity source, float prevHealth, float newHealth)
        {
            // The magnitude is compared, so heals and damage are treated alike: 100 to 99.5 with a
            // minimum of 1 is ignored, and a minimum of 0 lets every change through.
            if (Mathf.Abs(newHealth - prevHealth) < MinimumChangeToFireEvent.Value)
                return;
            
            PrevHealth.Value = prevHealth;
            NewHealth.Value = newHealth;
            HitWeakPoint.Value = false;
            // With no source, OUT_Attacker keeps whatever it held before.
            if (source)
            {
                OUT_Attacker.Value = source.gameObject;
            }
            
            Fsm.Event(SendEventOnChange);
        }

        void OnTakeDamage(TakeDamageDescription description)
        {
            if (description.Damage.DamageDoesntInterupt && IgnoreDamageIfNotInterupting.Value)
                return;

            if (Mathf.Abs(description.NewHealth - description.PreviousHealth) < MinimumChangeToFireEvent.Value)
                return;
            
            PrevHealth.Value = description.PreviousHealth;
            NewHealth.Value = description.NewHealth;
            // Unity's bool test on Proxy treats a missing or destroyed proxy as no weak point.
            HitWeakPoint.Value = description.Proxy ? description.Proxy.WeakPoint : false;
            
            if (description.Source != null)
            {
                OUT_Attacker.Value = description.Source.gameObject;
            }
            
            // The general damage event goes first; the weak-point event follows in the same call
            // only when the proxy reported a weak point.
            Fsm.Event(SendEventOnTakeDamage);
            if (HitWeakPoint.Value)
            {
                Fsm.Event(SendEventOnHitWeakPoint);
            }
        }

        private void OnDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
        {
            // Death is forwarded without writing any outputs.
            Fsm.Event(SendEventOnDeath);
        }

        public override void OnExit()
        {
            if (_component)
            {
                _component.OnHealthChangedEvent -= OnChangeHealth;
                _component.OnTakeDamageEvent -= OnTakeDamage;
                _component.OnDeathEvent -= OnDeath;
            }

        }
    }
}

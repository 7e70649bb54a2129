/*
 * Fires the weapon in a chosen slot of a WeaponManagerComponent as one salvo and sends
 * SalvoCompleteEvent when the salvo ends. InitAttackValues takes the salvo settings from the
 * weapon or from the action and arms either an end time or shot counting, and StartAttack then
 * begins firing. The salvo stops once OnUpdate sees the duration has passed or Shot reaches the
 * count. OnStopFiring then sets a flag so that OnUpdate waits for the weapon to stop before
 * sending the event and finishing. OnExit stops a weapon that is still firing and removes the shot
 * callbacks.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Character)]
    public class FireWeaponAction : AbstractEntityAction<WeaponManagerComponent>
    {
        [ActionSection("Salvo")]
        [Tooltip("The Weapon slot to target")]
        public FsmInt WeaponSlot = 0;

        [Tooltip("Determine which set of settings to use for the salvo")]
        public FsmBool UseWeaponDefaultsForSalvo = true;

        [HideIf("SalvoTypeIsShotCount")]
        [Tooltip("The amount of seconds before this AI makes a new decision / waits")]
        public FsmFloat SalvoDuration = 2.0f;

        [HideIf("SalvoTypeIsDuration")]
        [Tooltip("The amount of shots before this AI makes a new decision / waits")]
        public FsmInt SalvoShotCount = 3;

        [HideIf("UseDefaultSalvo")]
        [ObjectType(typeof(SalvoTypeEnum))]
        public FsmEnum SalvoType;

        [ActionSection("Event")]
        [Tooltip("The event calling the next decision")]
        public FsmEvent SalvoCompleteEvent;

        /// <summary>
        /// Shots counted in the current salvo; StartAttack resets the count and Shot advances it.
        /// </summary>
        protected int _shotsFired = 0;
        protected bool _salvoComplete = true;
        /// <summary>
        /// Set once stopping has been requested: OnUpdate then only waits for IsFiring to clear,
        /// and OnExit does not stop the weapon a second time.
        /// </summary>
        protected bool _waitingForAnimationComplete = false;
        protected float _salvoEndTime;
        protected SalvoTypeEnum _selectedSalvoType;
        protected float _setSalvoDuration;
        protected int _setShotcount;

        protected override void OnValidatedEnter()
        {
            if (!InitAttackValues())
            {
                return;
            }

            StartAttack();
        }

        protected bool InitAttackValues()
        {
            // A missing weapon logs an error but still sends SalvoCompleteEvent and finishes, so
            // the FSM moves on.
            if (!_component.ActiveWeapons[WeaponSlot.Value])
            {
                UnityEngine.Debug.LogError("Attempted to FireWeapon but " + this.Owner.name + " has no weapon in slot " + WeaponSlot.Value.ToString(), Fsm.Owner);

                Fsm.Event(SalvoCompleteEvent);
                Finish();

                return false;
            }

            if (UseWeaponDefaultsForSalvo.Value)
            {
                _selectedSalvoType = _component.ActiveWeapons[WeaponSlot.Value].SalvoType;
                _setSalvoDuration = _component.ActiveWeapons[WeaponSlot.Value].SalvoDuration;
                _setShotcount = _component.ActiveWeapons[WeaponSlot.Value].SalvoShotcount;
            }
            else
            {
                _selectedSalvoType = (SalvoTypeEnum)SalvoType.Value;
                _setSalvoDuration = SalvoDuration.Value;
                _setShotcount = SalvoShotCount.Value;
            }

            switch (_selectedSalvoType)
            {
                case SalvoTypeEnum.Duration:
                    // Example: at a Time.time of 10 with a duration of 2, the salvo ends on the
                    // first update after 12 while the weapon is firing.
                    _salvoEndTime = UnityEngine.Time.time + _setSalvoDuration;
                    break;
                case SalvoTypeEnum.Shotcount:
                    // Both ranged shots and ended melee attacks count toward the shot total.
                    _component.OnFire[WeaponSlot.Value] += Shot;
                    _component.OnMeleeEnded[WeaponSlot.Value] += Shot;
                    break;
            }

            _salvoComplete = false;

            return true;
        }

        protected void StartAttack()
        {
            _shotsFired = 0;
            _waitingForAnimationComplete = false;

            _component.StartFiringWeapon(WeaponSlot.Value);
        }

        public override void Reset()
        {
            base.Reset();

            WeaponSlot = 0;
            UseWeaponDefaultsForSalvo = true;
            SalvoType = SalvoTypeEnum.Shotcount;
            SalvoDuration = 2.0f;
            SalvoShotCount = 1;
            SalvoCompleteEvent = null;
        }

        public override void OnUpdate()
        {
            if (_waitingForAnimationComplete)
            {
                if (!_component.IsFiring(WeaponSlot.Value))
                {
                    Fsm.Event(SalvoCompleteEvent);

                    Finish();
                }

                return;
            }

            // A duration salvo stops only once the end time has passed and the weapon is still
            // reported as firing.
            if (_selectedSalvoType == SalvoTypeEnum.Duration && _component.IsFiring(WeaponSlot.Value) && _salvoEndTime < UnityEngine.Time.time)
            {
                _salvoComplete = true;

                OnStopFiring();
            }
        }

        protected void Shot()
        {
            _shotsFired += 1;

            // Example: with a shot count of 3 the third callback stops firing, and a count of zero
            // or less stops on the first callback.
            if(_shotsFired >= _setShotcount)
            {
                _salvoComplete = true;

                OnStopFiring();
            }
        }

        protected void OnStopFiring()
        {
            // Passes false where OnExit passes true, then leaves completion to OnUpdate.
            _component.StopFiringWeapon(WeaponSlot.Value, false);

            _waitingForAnimationComplete = true;
        }

        public override void OnExit()
        {
            base.OnExit();

            if (_component)
            {
                if (_component.IsFiring(WeaponSlot.Value) && !_waitingForAnimationComplete)
                {
                    _component.StopFiringWeapon(WeaponSlot.Value, true);
                }

                // Callbacks are only added for shot-count salvos, so removal follows the same
                // salvo type.
                if (_selectedSalvoType == SalvoTypeEnum.Shotcount)
                {
                    _component.OnFire[WeaponSlot.Value] -= Shot;
                    _component.OnMeleeEnded[WeaponSlot.Value] -= Shot;
                }
            }
        }

        public bool UseDefaultSalvo()
        {
            return UseWeaponDefaultsForSalvo.Value;
        }

        /// <summary>
        /// These drive HideIf: SalvoDuration is shown only with custom settings and a type other
        /// than Shotcount, and SalvoShotCount only with custom settings and a type other than
        /// Duration.
        /// </summary>
        public bool SalvoTypeIsShotCount()
        {
            return UseDefaultSalvo() || (SalvoTypeEnum)SalvoType.Value == SalvoTypeEnum.Shotcount;
        }

        public bool SalvoTypeIsDuration()
        {
            return UseDefaultSalvo() || (SalvoTypeEnum)SalvoType.Value == SalvoTypeEnum.Duration;
        }
    }
}

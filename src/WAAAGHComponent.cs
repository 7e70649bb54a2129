/*
 * Keeps a rage meter between 0 and MaxRage, fed by damage taken, damage dealt and kills, with kill
 * combos and friendly-fire multipliers. On the authority, rage decays after a delay. Reaching full
 * rage spawns FX and can start a Waaagh, which empties rage and raises the rage of local teammates
 * by RPC. The stream writer sends CurrentRage and readers overwrite theirs. Freezing blocks every
 * change.
 */
using FMODUnity;
using UnityEngine;

public class WAAAGHComponent : EntitySubComponent {
    public delegate void RageChangeEvent(WAAAGHComponent waaaghComponent, float previousRage, float newRage);

    public delegate void WaaaghEndEvent(WAAAGHComponent waaaghComponent);

    public delegate void WaaaghStartEvent(WAAAGHComponent waaaghComponent);

    public RageChangeEvent OnRageChange;
    public WaaaghStartEvent OnWaaaghStart;
    public WaaaghEndEvent OnWaaaghEnd;

    public bool UseRageFalloff = true;

    [Header("Rage gain settings")]
    [Tooltip("The energy gain when getting taking damage, total gain is this value multiplied by damage taken")]
    [SerializeField]
    protected float _waaaghRageGainedOnTakeDamage = 1;
    [Tooltip("The energy gain when hitting something, total gain is this value multiplied with damage dealt")]
    [SerializeField]
    protected float _waaaghRageGainedOnDealDamage = 0.5f;
    [Tooltip("Rage gained when killing an enemy, flat value")]
    [SerializeField]
    protected float _waaaghRageGainedOnKill = 5;
    [SerializeField]
    protected float _rageBoostForFriendlyCharactersOnWaaagh = 15;
    [SerializeField]
    protected float _rageBoostForFriendlyCharactersOnBigWaaagh = 50;

    [Header("Rage trigger limits")]
    [SerializeField]
    protected float _maxRage = 200f;

    [Header("Kill combo")]
    [Tooltip("Max time between Kills to add to the combo multiplier")]
    [SerializeField]
    protected float _killComboTimer = 2;
    [Tooltip("Each additional kill in the combo multiplies the rage gained by this value")]
    [SerializeField]
    protected float _additionalRageForComboCount = 1.2f;

    [Header("Friendly fire")]
    [SerializeField]
    protected float _receiveFriendlyFireRageMultiplier = 1.5f;
    [SerializeField]
    protected float _dealFriendlyFireRageMultiplier = 1.5f;

    [Header("WAAAGH mode")]
    [SerializeField]
    protected bool _autoTriggerWAAAGH;

    [Header("Falloff")]
    [SerializeField]
    protected float _timeTillRageFalloff = 10;
    [SerializeField]
    protected float _rageFalloffPerSecond = 5;

    [Header("FX")]
    public FXDescription OnRageFullFX;

    /// <summary>
    /// Holds the time at which falloff may begin, which ChangeRage sets to now plus
    /// _timeTillRageFalloff.
    /// </summary>
    protected float _lastRageGainTimestamp;
    protected float _lastKillTimestamp;
    protected int _currentKillCombo;

    public float CurrentRage { get; protected set; }

    public float MaxRage {
        get { return _maxRage; }
    }

    public override void OnPhotonSerializeView(Photon.Pun.PhotonStream stream, Photon.Pun.PhotonMessageInfo info) {
        base.OnPhotonSerializeView(stream, info);
        if (stream.IsWriting) {
            // Readers replace their value with each packet, so a local change on a non-writing
            // client lasts only until the next packet.
            stream.SendNext(CurrentRage);
        }
        else {
            CurrentRage = (float)stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Hooks the health and CoreEntity events that feed rage.
    /// </summary>
    protected override void Start() {
        if (CoreEntity.HasHealthComponent) {
            CoreEntity.HealthComponent.OnTakeDamageEvent += DoOnTakeDamage;
        }

        CoreEntity.OnDealtDamage += DoOnDealDamage;
        CoreEntity.OnKill += DoOnKill;
    }

    protected override void UpdateAuthority() {
        base.UpdateAuthority();

        if (!UseRageFalloff) {
            return;
        }

        // Decay stops at zero and also at full rage, so a full meter stays full until StartWaaagh.
        // For example, 5 per second at 50 fps removes 0.1 per frame.
        if (!RageGainIsFrozen
            && _rageFalloffPerSecond > 0 
            && CurrentRage > 0 
            && CurrentRage < _maxRage 
            && Time.time > _lastRageGainTimestamp) {

            // Min keeps rage from going below zero. A negative change doesn't refresh the falloff
            // timer.
            ChangeRage(-Mathf.Min(Time.deltaTime * _rageFalloffPerSecond, CurrentRage));
        }
    }

    protected virtual void DoOnTakeDamage(TakeDamageDescription description) {
        if (description.PreviousHealth > description.NewHealth) {
            // For example, health going from 100 to 70 with gain 1 gives 30 rage, or 45 when a
            // teammate caused it with a 1.5 multiplier.
            var value = _waaaghRageGainedOnTakeDamage * (description.PreviousHealth - description.NewHealth);

            if (description.Source && description.Source.EntityTeam == EntityTeam) {
                value *= _receiveFriendlyFireRageMultiplier;
            }

            ChangeRage(value);
        }
    }

    protected virtual void DoOnDealDamage(CoreEntity context, CoreEntity source, EDamageType damageType, int hitWeaponHash, float damage) {
        // Here source is the damaged entity: damage is capped at its current health, so 40 damage
        // on 25 health with a 0.5 gain gives 12.5 rage.
        if (source != null && source.EntityTeam != EntityTeam.ET_TEAM_0_Environment) {
            if(damage > source.HealthComponent.CurrentHealth) {
                damage = source.HealthComponent.CurrentHealth;
            }
            var value = _waaaghRageGainedOnDealDamage * damage;

            if (source.EntityTeam == EntityTeam) {
                value *= _dealFriendlyFireRageMultiplier;
            }

            ChangeRage(value);
        }
    }

    protected virtual void DoOnKill(CoreEntity context, CoreEntity killedEntity, int killedWeaponHash) {
        if (killedEntity == null || killedEntity.EntityTeam == EntityTeam.ET_TEAM_0_Environment) {
            return;
        }

        var value = _waaaghRageGainedOnKill;

        // The combo resets when more than _killComboTimer seconds have passed since the last kill.
        // A third kill in a chain gives 5 + 2 × 1.2 = 7.4, and the first gives 5.
        if (_lastKillTimestamp + _killComboTimer < Time.time) {
            _currentKillCombo = 0;
        }

        value += _currentKillCombo * _additionalRageForComboCount;

        _lastKillTimestamp = Time.time;
        _currentKillCombo++;

        ChangeRage(value);
    }

    public virtual void ChangeRage(float change) {
        if (RageGainIsFrozen) {
            return;
        }

        var previousRage = CurrentRage;
        // Clamping keeps rage within 0..MaxRage. OnRageChange still fires when the clamped value
        // doesn't change.
        CurrentRage = Mathf.Clamp(CurrentRage + change, 0, MaxRage);

        OnRageChange?.Invoke(this, previousRage, CurrentRage);

        if (change > 0) {
            _lastRageGainTimestamp = Time.time + _timeTillRageFalloff;
        }

        // Fires only on the step into full rage, not while rage stays full.
        if (CurrentRage >= MaxRage && previousRage < MaxRage) {
            OnRageFullFX.SpawnFX(transform.position, transform.rotation, null);

            if (_autoTriggerWAAAGH) {
                StartWaaagh();
            }
        }
    }

    public virtual void StartWaaagh() {
        if (RageGainIsFrozen || CurrentRage < MaxRage) {
            return;
        }

        // Empties rage before the RPC. Because the change is negative, the falloff timer is not
        // refreshed.
        ChangeRage(-CurrentRage);

        RPC("RPCStartWaaagh");
    }

    [Photon.Pun.PunRPC]
    void RPCStartWaaagh() {
        LogVerbose("Started waaagh");

        foreach (var characterEntity in CoreEntity.All[EntityTeam]) {
            // Each client boosts only the teammates it controls locally, skipping this entity and
            // any whose rage is frozen. The amount is this component's configured boost.
            if(characterEntity == CoreEntity || !characterEntity.IsLocal || !characterEntity.WaaaghComponent || characterEntity.WaaaghComponent.RageGainIsFrozen) {
                continue;
            }

            characterEntity.WaaaghComponent.ChangeRage(_rageBoostForFriendlyCharactersOnWaaagh);
        }

        OnWaaaghStart?.Invoke(this);
    }

    public virtual void EndWaaagh() {
        OnWaaaghEnd?.Invoke(this);
    }

    public bool RageGainIsFrozen { get; protected set; }

    public void SetRageFrozen(bool frozen) {
        if (frozen == RageGainIsFrozen) {
            return;
        }

        RageGainIsFrozen = frozen;

        // Unfreezing sets the falloff time to now, so decay can resume at once without the usual
        // delay.
        if (!RageGainIsFrozen) {
            _lastRageGainTimestamp = Time.time;
        }
    }

    public override void ResetForReuse() {
        base.ResetForReuse();
        OnRageChange = null;
        OnWaaaghStart = null;
        OnWaaaghEnd = null;

        CurrentRage = 0;
        UseRageFalloff = true;

        _lastRageGainTimestamp = 0;
        _lastKillTimestamp = 0;
        _currentKillCombo = 0;
    }
}

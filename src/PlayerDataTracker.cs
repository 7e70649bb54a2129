/*
 * Turns gameplay events of the locally owned player into analytics reports, each built by an
 * AnalyticsCustomEvents factory and sent through DataCollection.ReportEvent. StartClient
 * subscribes handlers to health, weapon, kill, ability, WAAAGH, checkpoint and dash events, and
 * OnDestroy removes them. UpdateClient samples the position every TimeInterval seconds and flushes
 * a pending weapon swap once it has stood for the swap buffer. Damage and kill counters are kept
 * both per active weapon and per level section, and each set is zeroed right after the report that
 * carries it. Spawned enemies are registered in a dictionary that sums the damage each one deals
 * until its death is reported.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PlayerDataTracker : EntitySubComponent
{
    public float TimeInterval = 2; //In seconds how often to send the data to the collection server

    /// <summary>
    /// Starts at -1, so the first movement report goes out on the first update where Time.time
    /// exceeds TimeInterval - 1; after that, with TimeInterval 2, a report at t=10 makes the next
    /// one go out after t=12.
    /// </summary>
    protected float _prevSendTime = -1;

    /// <summary>
    /// Every position sent in a movement report is kept here only for OnDrawGizmos to draw the
    /// path.
    /// </summary>
    protected List<Vector2> _communicatedPos = new List<Vector2>();

    /// <summary>
    /// Each recorded swap restarts this window, so swaps A to B at t=0 and B to C at t=1 give one
    /// report after t=3, with B as old weapon, C as new, and the counts of both.
    /// </summary>
    private float _swapBuffer = 2f; //Magic number to determine whether a swap means anything or not
    private float _lastSwapTimeStamp = 0f;
    private bool _weaponWheelOpen = false;
    /// <summary>
    /// True means no swap report is pending; WeaponWasSwapped clears it, while
    /// CommunicateWeaponSwap and the wheel handler set it again.
    /// </summary>
    private bool _weaponSwapDisabled = true;

    /// <summary>
    /// Counts since the last swap report, which zeroes them.
    /// </summary>
    private float _totalDamageDealtWithActiveWeapon = 0f;
    private int _totalKillsWithActiveWeapon = 0;
    private Weapon _newWeapon;
    private Weapon _oldWeapon;

    /// <summary>
    /// Totals since the last checkpoint report, which zeroes them.
    /// </summary>
    private float _totalDamageDealtInLevelSection = 0f;
    private int _totalKillsInLevelSection = 0;
    private int _totalDeathsInLevelSection = 0;

    /// <summary>
    /// Keyed by enemy entity; holds the damage that enemy has dealt through its OnDealtDamage event
    /// since it was registered at spawn.
    /// </summary>
    private Dictionary<CoreEntity, float> _enemyDamageDealt = new Dictionary<CoreEntity, float>();
   
    #region Unity Callbacks
    protected override void StartClient()
    {
        base.StartClient();

        //Only care about local tracking, not other peoples' tracking
        if (!HasOwner)
        {
            // Returning before the subscriptions leaves OnDestroy removing handlers that were
            // never added, which a C# event simply ignores.
            Destroy(this);
            return;
        }

        HealthComponent.OnDeathEvent += CommunicateDeath;
        HealthComponent.OnTakeDamageEvent += CommunicateDamage;
        PlayerWeaponManagerComponent.WeaponWheelToggled += WeaponWheelStateChanged;
        WeaponManagerComponent.OnSwitchWeapons[0] += WeaponWasSwapped;
        CoreEntity.OnDealtDamage += AddDamageToCurrentWeapon;
        CoreEntity.OnKill += AddKillToCurrentWeapon;
        CoreEntity.OnEntitySpawned += AssignDeathEventToEntity;
        ClassComponent.OnAbilityActivated += CommunicateSpecialAbilityUsed;
        WaaaghComponent.OnWaaaghStart += CommunicateWaaaghTriggered;
        Checkpoint.OnActivatedCheckpointGlobal += CommunicateLevelSectionComplete;
        MovementController.OnShoulderBash += CommunicateDashUsed;
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        if ((_prevSendTime + TimeInterval) < Time.time)
        {
            DataCollection.ReportEvent(AnalyticsCustomEvents.MovementEventName, AnalyticsCustomEvents.CreateMovementEventInformation(Owner.LocalPlayerIndex,
                transform.position));

            _communicatedPos.Add(transform.position);
            _prevSendTime = Time.time;

            LogVerbose("Movement data sent");
        }

        if (!_weaponSwapDisabled && (_lastSwapTimeStamp + _swapBuffer) < Time.time)
        {
            CommunicateWeaponSwap(_oldWeapon, _newWeapon);
        }
    }
    #endregion

    #region Callbackz
    protected void CommunicateDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        _totalDeathsInLevelSection++;

        PlayerSnapshot snapshot = new PlayerSnapshot(context.CoreEntity);

        // A death without a source reports an empty killer name.
        DataCollection.ReportEvent(AnalyticsCustomEvents.PlayerDeathEventName, AnalyticsCustomEvents.CreatePlayerDeathEventInformation(source == null ? "" : source.FullNetworkedName,
            snapshot));
        LogVerbose("Player death data sent");
    }

    protected void CommunicateDamage(TakeDamageDescription description)
    {
        PlayerSnapshot snapshot = new PlayerSnapshot(description.Context.CoreEntity);

        // The damage is the health drop, PreviousHealth minus NewHealth, so going from 100 to 75
        // reports 25; a null source gives a null attacker name.
        DataCollection.ReportEvent(AnalyticsCustomEvents.PlayerDamageEventName, AnalyticsCustomEvents.CreatePlayerDamageEventInformation(
            description.Source?.FullNetworkedName, description.PreviousHealth - description.NewHealth,
            snapshot));
        LogVerbose("Player Damage data sent");
    }

    protected void CommunicateWeaponSwap(Weapon oldWeapon, Weapon newWeapon)
    {
        // Set first so UpdateClient does not send the same swap again on the next frame.
        _weaponSwapDisabled = true;

        DataCollection.ReportEvent(AnalyticsCustomEvents.WeaponSwapEventName, AnalyticsCustomEvents.CreateWeaponSwapEventInformation(_totalDamageDealtWithActiveWeapon, _totalKillsWithActiveWeapon,
            _newWeapon is null ? null : (string)_newWeapon.Name, _oldWeapon is null ? null : (string)_oldWeapon.Name, transform.position));

        // Zeroed so the next weapon's counts start from nothing; the level-section totals are left
        // as they are.
        _totalDamageDealtWithActiveWeapon = 0;
        _totalKillsWithActiveWeapon = 0;

        LogVerbose("Weapon Swap data sent");
    }

    protected void WeaponWasSwapped(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        // While the wheel is open, swaps are not recorded; closing the wheel reports one swap from
        // the weapon held at opening to the one held at closing.
        if (!_weaponWheelOpen)
        {
            _lastSwapTimeStamp = Time.time;
            _weaponSwapDisabled = false;

            _newWeapon = newWeapon;
            _oldWeapon = oldWeapon;
        }
    }

    protected void WeaponWheelStateChanged(bool open)
    {
        _weaponWheelOpen = open;
        // Cancels any pending debounced swap so UpdateClient will not report it separately.
        _weaponSwapDisabled = true;

        if (_weaponWheelOpen)
        {
            // The weapon held when the wheel opens becomes the old weapon of the report sent on
            // close.
            _oldWeapon = WeaponManagerComponent.GetActiveWeapon(WeaponManagerComponent.DEFAULT_WEAPON_SLOT);
        }
        else
        {
            // The report sends the stored fields, so the weapon chosen in the wheel is stored first.
            _newWeapon = WeaponManagerComponent.GetActiveWeapon(WeaponManagerComponent.DEFAULT_WEAPON_SLOT);
            CommunicateWeaponSwap(_oldWeapon, _newWeapon);
        }
    }

    protected void AddDamageToCurrentWeapon(CoreEntity context, CoreEntity source, EDamageType damageType, int hitWeaponHash, float amount)
    {
        // The same amount feeds both the per-weapon and the per-section total.
        _totalDamageDealtInLevelSection += amount;
        _totalDamageDealtWithActiveWeapon += amount;
    }

    protected void AddKillToCurrentWeapon(CoreEntity context, CoreEntity killedEntity, int killedWeaponHash)
    {
        _totalKillsInLevelSection++;
        _totalKillsWithActiveWeapon++;
    }

    protected void CommunicateEnemyDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // Precondition: the entity was registered by AssignDeathEventToEntity, since the
        // dictionary indexer throws for a missing key.
        DataCollection.ReportEvent(AnalyticsCustomEvents.EnemyDeathEventName, AnalyticsCustomEvents.CreateEnemyDeathEventInformation(context.transform.position,
            context.FullNetworkedName, _enemyDamageDealt[context.CoreEntity]));

        // Removing the entry lets AssignDeathEventToEntity add the same entity again later without
        // Dictionary.Add throwing on a duplicate key.
        _enemyDamageDealt.Remove(context.CoreEntity);
        LogVerbose("Enemy Death data sent");
    }

    protected void AssignDeathEventToEntity(CoreEntity entity)
    {
        // Registers only entities on a team other than this player's, outside the environment
        // team, and with a health component.
        if(entity.EntityTeam != CoreEntity.EntityTeam
            && entity.EntityTeam != EntityTeam.ET_TEAM_0_Environment
            && entity.HasHealthComponent)
        {
            entity.HealthComponent.OnDeathEvent += CommunicateEnemyDeath;
            entity.OnDealtDamage += AddDamageDealt;
            // Starts the entity at zero dealt damage; Dictionary.Add throws if the same entity is
            // registered twice before its death removes it.
            _enemyDamageDealt.Add(entity, 0);
        }
    }

    protected void AddDamageDealt(CoreEntity context, CoreEntity source, EDamageType damageType, int hitWeaponHash, float amount)
    {
        // Only damage from registered enemies counts toward their damage-to-player total; the
        // dealing enemy is the context, source is the entity it hit.
        if (_enemyDamageDealt.ContainsKey(context))
        {
            _enemyDamageDealt[context] += amount;
        }
    }

    /// <summary>
    /// Sends only the shared time and scene fields plus the player snapshot, with no event-specific
    /// fields.
    /// </summary>
    protected void CommunicateSpecialAbilityUsed()
    {
        PlayerSnapshot snapshot = new PlayerSnapshot(CoreEntity);
        Dictionary<string, object> info = AnalyticsCustomEvents.CreateInformationDictionary();
        snapshot.AddToDictionary(ref info);
        DataCollection.ReportEvent(AnalyticsCustomEvents.SpecialAbilityEventName, info);
        LogVerbose("Special ability data sent");
    }

    protected void CommunicateWaaaghTriggered(WAAAGHComponent waaaghComponent)
    {
        PlayerSnapshot snapshot = new PlayerSnapshot(waaaghComponent.CoreEntity);
        // The BigWaaagh field is sent as false from here.
        DataCollection.ReportEvent(AnalyticsCustomEvents.WaaaghEventName, AnalyticsCustomEvents.CreateWaaaghEventInformation(false, snapshot));
        LogVerbose("Waaagh data sent");
    }

    protected void CommunicateLevelChange()
    {

    }

    /// <summary>
    /// The checkpoint ID becomes the section's UniqueID, and the three section totals are reset
    /// after the report so the next section counts from zero.
    /// </summary>
    protected void CommunicateLevelSectionComplete(int checkpointID)
    {
        DataCollection.ReportEvent(AnalyticsCustomEvents.LevelSectionCompleteEventName, AnalyticsCustomEvents.CreateLevelSectionCompleteEventInformation(_totalDamageDealtInLevelSection,
            _totalDeathsInLevelSection, _totalKillsInLevelSection, checkpointID));

        _totalDamageDealtInLevelSection = 0;
        _totalKillsInLevelSection = 0;
        _totalDeathsInLevelSection = 0;

        LogVerbose("Level section data sent");
    }

    /// <summary>
    /// Like the special ability report, only time, scene and the player snapshot are sent.
    /// </summary>
    protected void CommunicateDashUsed()
    {
        PlayerSnapshot snapshot = new PlayerSnapshot(CoreEntity);
        Dictionary<string, object> info = AnalyticsCustomEvents.CreateInformationDictionary();
        snapshot.AddToDictionary(ref info);
        DataCollection.ReportEvent(AnalyticsCustomEvents.DashUsedEventName, info);
        LogVerbose("Dash data sent");
    }
    #endregion

    /// <summary>
    /// Removes the handlers that StartClient added, so the destroyed tracker stops receiving
    /// events.
    /// </summary>
    protected void OnDestroy()
    {
        if (HealthComponent)
        {
            HealthComponent.OnDeathEvent -= CommunicateDeath;
            HealthComponent.OnTakeDamageEvent -= CommunicateDamage;
        }
        if (WeaponManagerComponent)
        {
            WeaponManagerComponent.OnSwitchWeapons[0] -= WeaponWasSwapped;
            PlayerWeaponManagerComponent.WeaponWheelToggled -= WeaponWheelStateChanged;
        }
        if (CoreEntity)
        {
            CoreEntity.OnDealtDamage -= AddDamageToCurrentWeapon;
            CoreEntity.OnKill -= AddKillToCurrentWeapon;
        }
        CoreEntity.OnEntitySpawned -= AssignDeathEventToEntity;
        if (ClassComponent)
        {
            ClassComponent.OnAbilityActivated -= CommunicateSpecialAbilityUsed;
        }
        if (WaaaghComponent)
        {
            WaaaghComponent.OnWaaaghStart -= CommunicateWaaaghTriggered;
        }

        Checkpoint.OnActivatedCheckpointGlobal -= CommunicateLevelSectionComplete;
    }

    /// <summary>
    /// Draws the reported positions as connected segments in the Scene view; with fewer than two
    /// points there is nothing to join.
    /// </summary>
    protected void OnDrawGizmos()
    {
        if (_communicatedPos.Count > 1)
        {
            Vector2 previous = _communicatedPos[0];
            for (int i = 1; i < _communicatedPos.Count; i++)
            {
                Gizmos.DrawLine(previous, _communicatedPos[i]);
                previous = _communicatedPos[i];
            }
        }
    }
}

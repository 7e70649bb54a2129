/*
 * Spawns a wave of enemies at spawn points over time and registers them in a shared Wave. On entry
 * it resolves or creates the Wave and subscribes to its removal event. On the master client it
 * also builds _spawnOrder: each enemy entry repeated by its weight, plus bonus entries bought with
 * a difficulty-scaled combat value, optionally shuffled. OnUpdate spawns one entry every
 * SpawnTimeInterval seconds. Spawning pauses at the difficulty's max and resumes through
 * UpdateWaveEntities at the min. WeightedEnemyKeys, InitialEnemyEvents, SpawnDifficulty and
 * IncludeInWave are indexed like WeightedEnemyValues, as CheckArrayLengths enforces.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class SpecificWaveSpawnAction : FsmStateAction
    {
        /// <summary>
        /// Chosen per entry through WeightedEnemyKeys; an empty array makes OnEnter log a warning
        /// and finish without spawning.
        /// </summary>
        public SpawnPointComponent[] Spawnpoints = new SpawnPointComponent[0];
        
        //All ints here follow their defined weights
        public int[] WeightedEnemyKeys = new int[0];

        /// <summary>
        /// Each entry's Weight is how many copies it gets in the base spawn order and also its
        /// relative chance in the bonus draw.
        /// </summary>
        public WeightedEnemy[] WeightedEnemyValues = new WeightedEnemy[0];

        //the events send to the entities once spawned
        public FsmEvent[] InitialEnemyEvents = new FsmEvent[0];

        /// <summary>
        /// Entries marked false still spawn, but they are never added to the Wave and do not count
        /// toward its entity or combat totals.
        /// </summary>
        public bool[] IncludeInWave = new bool[0];

        /// <summary>
        /// Holds the shared Wave; when it has none, OnEnter gets or creates one by hierarchy path
        /// and writes it back here.
        /// </summary>
        public FsmObject WaveObject;

        public float SpawnTimeInterval = .5f;

        [Tooltip("Shuffling the order in which the entities spawn")]
        public FsmBool ShuffleSpawn = false;

        [Tooltip("The min amount of enemies that are always active")]
        public int MinAmountInWave = -1;

        [Tooltip("The max amount of entities to be active at once")]
        public int MaxAmountInWave = -1;

        /// <summary>
        /// One value per Difficulty_Internal member, indexed by the current difficulty cast to int;
        /// UpdateWaveEntities reads it as the level at which spawning resumes.
        /// </summary>
        public int[] MinAmountInWaveBasedOnDifficulty = new int[] { -1, -1, -1, -1, -1 };

        /// <summary>
        /// Same layout; SpawnNextEnemy treats 0 or less, like the default -1, as no cap on live
        /// entities.
        /// </summary>
        public int[] MaxAmountInWaveBasedOnDifficulty = new int[] { -1, -1, -1, -1, -1 };

        /// <summary>
        /// Minimum difficulty per entry. Entries above the current difficulty still hold slots in
        /// the spawn order, but they add nothing to the wave totals, are passed over by
        /// SpawnNextEnemy and are never drawn as bonus spawns.
        /// </summary>
        public Difficulty_Internal[] SpawnDifficulty = new Difficulty_Internal[0];

        /// <summary>
        /// When true, pausing and resuming compare the Wave's live combat value with the
        /// CombatValue arrays instead of its live entity count with the Amount arrays.
        /// </summary>
        public bool MinMaxAsCombatValue;

        public float[] MinCombatValueInWaveBasedOnDifficulty = new float[] { -1, -1, -1, -1, -1 };

        public float[] MaxCombatValueInWaveBasedOnDifficulty = new float[] { -1, -1, -1, -1, -1 };

        [Tooltip("The min amount of enemies that are always active")]
        public float MinCombatValueInWave = -1; 
        
        [Tooltip("The max amount of entities to be active at once")]
        public float MaxCombatValueInWave = -1;

        /// <summary>
        /// Gates OnUpdate. It is cleared when the max is reached or the order runs out, and set
        /// again by OnEnter and UpdateWaveEntities.
        /// </summary>
        private bool _spawning;
        private float _lastSpawnTime;

        private Wave _createdWave;
        /// <summary>
        /// Indices into WeightedEnemyValues in the order they will spawn; built only on the master
        /// client.
        /// </summary>
        private List<int> _spawnOrder;
        private int _currentSpawnId;
        /// <summary>
        /// Entity count and combat weight of the entries that join the Wave, reported through
        /// Wave.AddBuffer.
        /// </summary>
        private int _totalNumberOfEntitiesToAddToWave;
        private float _totalCombatWeightToSpawn;
        /// <summary>
        /// Length of the spawn order: the summed weights of entries with a CoreEntity, including
        /// those above the current difficulty or excluded from the wave, plus one per bonus spawn.
        /// </summary>
        private int _totalNumberOfEntitiesToSpawn;
        /// <summary>
        /// Budget for bonus spawns. It is seeded from the Wave's AdditionalCombatValue, raised by
        /// scaled combat weight in CreateWaveBuffer, spent by GenerateDifficultyBasedBonusSpawns
        /// and written back to the Wave.
        /// </summary>
        private float _additionalCombatValue = 0;

        public override void OnPreprocess()
        {
            base.OnPreprocess();
            string errorMessage = "";
            // Passing false only reports problems; the arrays stay unchanged until OnEnter repairs
            // them.
            if (CheckArrayLengths(false, out errorMessage))
                Debug.LogError(errorMessage, this.Fsm.OwnerObject);
        }
        public override string ErrorCheck()
        {
            string errorMessage = "";
            if (CheckArrayLengths(false, out errorMessage))
                Debug.LogError(errorMessage, this.Fsm.OwnerObject);
            // The message is appended directly after any base message, with no separator.
            return base.ErrorCheck() + errorMessage;
        }

        public override void Reset()
        {
            base.Reset();
            this.ResetPrivateValues();
        }

        /// <summary>
        /// Clears the per-run counters so that re-entering rebuilds the order from zero;
        /// _additionalCombatValue is reloaded from the Wave in CreateWaveBuffer instead.
        /// </summary>
        private void ResetPrivateValues()
        {
            _currentSpawnId = 0;
            _totalNumberOfEntitiesToAddToWave = 0;
            _totalCombatWeightToSpawn = 0;
            _totalNumberOfEntitiesToSpawn = 0;
        }

        public override void OnEnter()
        {
            this.ResetPrivateValues();

            if (Spawnpoints.Length == 0)
            {
                Debug.LogWarning("There are no spawnpoints with entities assigned to the waveSpawner");
                this.Finish();
                return;
            }

            string errorMessage;
            // Here fix is true, so mismatched arrays are replaced with defaults, losing their
            // configured values, before any of them is indexed.
            if (CheckArrayLengths(true, out errorMessage))
                Debug.LogWarning(errorMessage, this.Fsm.Owner);
            if (this.WaveObject != null)
            {
                _createdWave = this.WaveObject.Value as Wave;
            }
            // Example: owner path Level/Spawner, FSM Waves and variable Wave1 give
            // Level/Spawner/Waves/Wave1 as the key passed to GetOrCreateWave.
            if (_createdWave == null)
            {
                var path = ZENMERENUtility.GetPathInHierarchy(Owner);
                path += "/" + Fsm.Name;
                path += "/" + WaveObject.Name;
                _createdWave = Wave.GetOrCreateWave(path, WaveObject.Name);
                if (this.WaveObject != null)
                {
                    this.WaveObject.Value = _createdWave;
                }
            }

            // Subscribed on every client and removed in OnExit; each entity that leaves the wave
            // may restart spawning through UpdateWaveEntities.
            _createdWave.OnEntityRemovedFromWave += UpdateWaveEntities;
            _createdWave.MarkWaveNotCleared();

            // Only the master client builds the order and buffer; other clients finish on their
            // first spawn tick.
            if (Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                CreateWaveBuffer();
            }
            _spawning = true;
        }

        /// <summary>
        /// Returns true with one combined message when any array is null or the wrong size.
        /// Per-difficulty arrays must match the Difficulty_Internal count, and per-enemy arrays
        /// must match WeightedEnemyValues. With fix set, each bad array is rebuilt with defaults
        /// (-1 limits, null events, Base difficulty, included, key 0), discarding its old contents.
        /// </summary>
        public bool CheckArrayLengths(bool fix, out string error)
        {
            error = "";
            System.Array values = Enum.GetValues(typeof(Difficulty_Internal));
            if(MinAmountInWaveBasedOnDifficulty == null)
            {
                error += "- MinAmountInWaveBasedOnDifficulty was null\n";
                if(fix)
                    MinAmountInWaveBasedOnDifficulty = Enumerable.Repeat(-1, values.Length).ToArray();
            }
            else if(MinAmountInWaveBasedOnDifficulty.Length != values.Length)
            {
                error += "- MinAmountInWaveBasedOnDifficulty did not have the correct length\n";
                if(fix)
                    MinAmountInWaveBasedOnDifficulty = Enumerable.Repeat(-1, values.Length).ToArray();
            }

            if (MaxAmountInWaveBasedOnDifficulty == null)
            {
                error += "- MaxAmountInWaveBasedOnDifficulty was null\n";
                if (fix)
                    MaxAmountInWaveBasedOnDifficulty = Enumerable.Repeat(-1, values.Length).ToArray();
            }
            else if (MaxAmountInWaveBasedOnDifficulty.Length != values.Length)
            {
                error += "- MaxAmountInWaveBasedOnDifficulty did not have the correct length\n";
                if (fix)
                    MaxAmountInWaveBasedOnDifficulty = Enumerable.Repeat(-1, values.Length).ToArray();
            }

            if (MinCombatValueInWaveBasedOnDifficulty == null)
            {
                error += "- MinCombatValueInWaveBasedOnDifficulty was null\n";
                if (fix)
                    MinCombatValueInWaveBasedOnDifficulty = Enumerable.Repeat(-1f, values.Length).ToArray();
            }
            else if (MinCombatValueInWaveBasedOnDifficulty.Length != values.Length)
            {
                error += "- MinCombatValueInWaveBasedOnDifficulty did not have the correct length\n";
                if (fix)
                    MinCombatValueInWaveBasedOnDifficulty = Enumerable.Repeat(-1f, values.Length).ToArray();
            }

            if (MaxCombatValueInWaveBasedOnDifficulty == null)
            {
                error += "- MaxCombatValueInWaveBasedOnDifficulty was null\n";
                if (fix)
                    MaxCombatValueInWaveBasedOnDifficulty = Enumerable.Repeat(-1f, values.Length).ToArray();
            }
            else if (MaxCombatValueInWaveBasedOnDifficulty.Length != values.Length)
            {
                error += "- MaxCombatValueInWaveBasedOnDifficulty did not have the correct length\n";
                if (fix)
                    MaxCombatValueInWaveBasedOnDifficulty = Enumerable.Repeat(-1f, values.Length).ToArray();
            }

            // Checked before the per-enemy arrays, because their repaired sizes come from this
            // array's length.
            if (WeightedEnemyValues == null)
            {
                error += "- WeightedEnemyValues was null\n";
                if (fix)
                    WeightedEnemyValues = new WeightedEnemy[0];
            }

            if (InitialEnemyEvents == null)
            {
                error += "- InitialEnemyEvents was null\n";

                if (fix)
                    InitialEnemyEvents = Enumerable.Repeat<FsmEvent>(null, WeightedEnemyValues.Length).ToArray();
            }
            else if (InitialEnemyEvents.Length != WeightedEnemyValues.Length)
            {
                error += "- The initial event list was not filled in (" + this.Fsm.Name + ")\n";
                if (fix)
                {
                    InitialEnemyEvents = new FsmEvent[WeightedEnemyValues.Length];
                    for (int i = 0; i < InitialEnemyEvents.Length; i++)
                        InitialEnemyEvents[i] = null;
                }
            }

            if(SpawnDifficulty == null)
            {
                error += "- SpawnDifficulty was null\n";
                if(fix)
                    SpawnDifficulty = Enumerable.Repeat(Difficulty_Internal.Base, WeightedEnemyValues.Length).ToArray();
            }
            else if (SpawnDifficulty.Length != WeightedEnemyValues.Length)
            {
                error += "- The difficulty list was not filled in (" + this.Fsm.Name + ")\n";
                if (fix)
                {
                    SpawnDifficulty = new Difficulty_Internal[WeightedEnemyValues.Length];
                    for (int i = 0; i < SpawnDifficulty.Length; i++)
                        SpawnDifficulty[i] = Difficulty_Internal.Base;
                }
            }

            if (IncludeInWave == null)
            {
                error += "- IncludeInWave was null\n";
                if (fix)
                    IncludeInWave = Enumerable.Repeat(true, WeightedEnemyValues.Length).ToArray();
            }
            else if (IncludeInWave.Length != WeightedEnemyValues.Length)
            {
                error += "- The include in wave list was not filled in (" + this.Fsm.Name + ")\n";
                if (fix)
                {
                    IncludeInWave = new bool[WeightedEnemyValues.Length];
                    for (int i = 0; i < IncludeInWave.Length; i++)
                        IncludeInWave[i] = true;
                }
            }

            if (WeightedEnemyKeys == null)
            {
                error += "- WeightedEnemyKeys was null\n";
                if (fix)
                    WeightedEnemyKeys = Enumerable.Repeat(0, WeightedEnemyValues.Length).ToArray();
            }
            else if (WeightedEnemyKeys.Length != WeightedEnemyValues.Length)
            {
                error += "- The WeightedEnemyKeys list was not filled in (" + this.Fsm.Name + ")\n";
                if (fix)
                {
                    WeightedEnemyKeys = new int[WeightedEnemyValues.Length];
                    for (int i = 0; i < WeightedEnemyKeys.Length; i++)
                        WeightedEnemyKeys[i] = 0;
                }
            }

            if (!string.IsNullOrEmpty(error))
            {
                error = "The following serialization errors were found in " + this.Fsm.Name + "(" + this.Fsm.OwnerObject + ")\n" + error + "SOLUTION: Open the Fsm, search this action, search this action and select fix serialization.";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Totals what joins the wave and the bonus budget, builds the spawn order, then reports
        /// both to the Wave.
        /// </summary>
        protected void CreateWaveBuffer()
        {
            if (this._createdWave != null)
            {
                _additionalCombatValue = _createdWave.AdditionalCombatValue;
            }
            // Example: a multiplier of 1.0 at this difficulty, 0.5 per extra player and 2 players
            // give 1.5. An included entry with Weight 3 and CombatWeight 2 then adds 3 to the wave
            // count, 6 to the combat weight and 9 to the bonus budget.
            var mult = ZENMERENGlobalSettings.DifficultyMultiplier_Spawns[GameManager.GetCurrentInternalDifficulty()];
            mult += (GameManager.PlayerCount - 1) * ZENMERENGlobalSettings.AdditionalSpawnMultiplierPerAdditionalPlayer;
            for (int i = 0, length = WeightedEnemyValues.Length; i < length; i++)
            {
                if (WeightedEnemyValues[i].Enemy == null)
                    continue;
                // Entries without a CoreEntity do not count toward the wave totals, and
                // FillSpawnOrder skips them too.
                if (WeightedEnemyValues[i].Enemy.GetComponent<CoreEntity>())
                {
                    if (SpawnDifficulty[i] <= GameManager.GetCurrentInternalDifficulty() && IncludeInWave[i])
                    {
                        _totalNumberOfEntitiesToAddToWave += WeightedEnemyValues[i].Weight;
                        _additionalCombatValue += WeightedEnemyValues[i].Weight * WeightedEnemyValues[i].Enemy.GetComponent<CoreEntity>().CombatWeight * mult;
                        _totalCombatWeightToSpawn += WeightedEnemyValues[i].Weight * WeightedEnemyValues[i].Enemy.GetComponent<CoreEntity>().CombatWeight;
                    }
                    // Counted for every entry with a CoreEntity, since FillSpawnOrder places all
                    // of them in the order regardless of difficulty or IncludeInWave.
                    _totalNumberOfEntitiesToSpawn += WeightedEnemyValues[i].Weight;
                }
            }

            // Must follow the totals: the order's length comes from _totalNumberOfEntitiesToSpawn,
            // and bonus spawns raise the totals before AddBuffer reports them.
            FillSpawnOrder();
            if (this._createdWave != null)
            {
                this._createdWave.AddBuffer(_totalNumberOfEntitiesToAddToWave, _totalCombatWeightToSpawn);
                this._createdWave.AdditionalCombatValue = _additionalCombatValue;
            }
        }

        protected void FillSpawnOrder()
        {
            _spawnOrder = new List<int>(_totalNumberOfEntitiesToSpawn);

            // Example: weights [2, 0, 1] add index 0 twice, advance head when entityNumber + 1
            // reaches 2, skip index 1 and add index 2, giving [0, 0, 2].
            int head = 0; //which variant are we getting
            int previousTotal = 0; //how many of the previous mobs are in the order
            for (int entityNumber = 0; entityNumber < _totalNumberOfEntitiesToSpawn; entityNumber++)
            {
                // Skips variants with zero or negative weight, or without an enemy or CoreEntity,
                // so that none of them is ever added.
                while (WeightedEnemyValues[head].Weight <= 0 || WeightedEnemyValues[head].Enemy == null || !WeightedEnemyValues[head].Enemy.GetComponent<CoreEntity>())
                {
                    head++;
                }
                _spawnOrder.Add(head);
                if (entityNumber + 1 >= WeightedEnemyValues[head].Weight + previousTotal)
                {
                    //we are done filling the spawn order with this mob type
                    previousTotal += WeightedEnemyValues[head].Weight;
                    ++head;
                }
            }
            // Bonus entries are appended before the shuffle, so shuffling mixes them into the base
            // order rather than leaving them at the end.
            GenerateDifficultyBasedBonusSpawns();

            // Fisher–Yates shuffle: each slot swaps with a random slot at or after it, and the int
            // overload of Random.Range excludes its upper bound.
            if (ShuffleSpawn.Value)
                for (int i = 0; i < _spawnOrder.Count; i++)
                {
                    int swapVariant = _spawnOrder[i];
                    int swapIndex = UnityEngine.Random.Range(i, _spawnOrder.Count);
                    _spawnOrder[i] = _spawnOrder[swapIndex];
                    _spawnOrder[swapIndex] = swapVariant;
                }
        }

        /// <summary>
        /// Spends the bonus budget one enemy at a time until nothing affordable is left. Each pass
        /// is a weighted draw over allowed entries whose CombatWeight is above 0 and within the
        /// budget. Entry i replaces the current pick with a chance of its Weight over the running
        /// total. Example: a budget of 5 with entries costing 2 and 4 keeps picking until 1
        /// remains, which neither can afford.
        /// </summary>
        protected void GenerateDifficultyBasedBonusSpawns()
        {
            while (_additionalCombatValue > 0)
            {
                var index = -1;
                float newCombatValue = 0;
                float totalWeight = 0, randomWeight;

                for (var i = 0; i < SpawnDifficulty.Length; i++)
                {
                    //Allow spawning for all difficulties up to the current one
                    if (SpawnDifficulty[i] <= GameManager.GetCurrentInternalDifficulty())
                    {
                        var entity = WeightedEnemyValues[i].Enemy?.GetComponent<CoreEntity>();
                        if (entity != null && entity.CombatWeight <= _additionalCombatValue && entity.CombatWeight > 0)
                        {
                            totalWeight += WeightedEnemyValues[i].Weight;
                            randomWeight = UnityEngine.Random.Range(0, totalWeight);
                            if (randomWeight < WeightedEnemyValues[i].Weight)
                            {
                                index = i;
                                newCombatValue = entity.CombatWeight;

                            }
                        }
                    }
                }
                // Nothing fits the remaining budget; the leftover stays in _additionalCombatValue
                // and is written back to the Wave.
                if (index < 0)
                    break;

                _totalNumberOfEntitiesToSpawn++;

                // Bonus entries always spawn, but only included ones count toward the wave totals.
                if (IncludeInWave[index])
                {
                    _totalNumberOfEntitiesToAddToWave++;
                    _totalCombatWeightToSpawn += WeightedEnemyValues[index].Enemy.GetComponent<CoreEntity>().CombatWeight;
                }

                _additionalCombatValue -= newCombatValue;
                _spawnOrder.Add(index);
            }
        }

        public override void OnUpdate()
        {
            if (_spawning)
            {
                // Example: with the 0.5 default, a spawn at 10.0 allows the next one on the first
                // update at or after 10.5. _lastSpawnTime is not reset between runs, so after a
                // long gap or a pause the next spawn happens on the first update.
                if (_lastSpawnTime + SpawnTimeInterval <= Time.time)
                {
                    SpawnNextEnemy();
                    _lastSpawnTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Spawns the entry at _currentSpawnId and advances one slot per call, finishing when the
        /// order is used up.
        /// </summary>
        private void SpawnNextEnemy()
        {
            // Other clients never spawn; they finish and keep the wave marked not cleared.
            if (!GGWPUNRoomManager.IsMasterClient)
            {
                if (_createdWave != null)
                {
                    Finish();
                    _createdWave.MarkWaveNotCleared();
                }
                return;
            }
            // An order with no usable entries finishes without spawning.
            if (_currentSpawnId >= _spawnOrder.Count)
            {
                _spawning = false;
                this.Finish();
                return;
            }
            //if the amount to be spawned is based on difficulty, check if we reached the maximum
            int index = _spawnOrder[_currentSpawnId];
            // Entries above the current difficulty are passed over within the same tick; running
            // off the end finishes the action.
            while (SpawnDifficulty[index] > GameManager.GetCurrentInternalDifficulty())
            {
                _currentSpawnId++;
                if (_currentSpawnId < _spawnOrder.Count)
                {
                    index = _spawnOrder[_currentSpawnId];
                }
                else
                {
                    _spawning = false;
                    this.Finish();
                    return;
                }
            }

            // Example: key 5 with 3 spawn points clamps to 2, which differs from 5, so a warning
            // is logged and spawn point 0 is used instead.
            int spawnPointKey = Mathf.Clamp(WeightedEnemyKeys[index], 0, Spawnpoints.Length-1);
            if(spawnPointKey != WeightedEnemyKeys[index])
            {
                Debug.LogWarning("Out of bounds key found at spawnIndex " + index.ToString() + ".\n Another spawnpoint will possibly be used than the one this entity was assigned to");
                if (Spawnpoints.Length<0)
                {
                    _spawning = false;
                    this.Finish();
                    return;
                }
                spawnPointKey = 0;
            }
            var spawnPoint = Spawnpoints[spawnPointKey];

            //try spawn this mob
            if (WeightedEnemyValues[index].Enemy != null && spawnPoint != null)
            {
                var enemy = spawnPoint.SpawnEntity(WeightedEnemyValues[index].Enemy?.GetComponent<CoreEntity>());
                if (InitialEnemyEvents[index] != null)
                    enemy?.GetComponent<PlayMakerFSM>().SendEvent(
                            InitialEnemyEvents[index].Name);
                if (IncludeInWave[index] && _createdWave != null)
                {
                    if (enemy)
                    {
                        _createdWave.AddEntity(enemy);
                    }
                    // Checked only after an included entity. Spawning pauses once the live total
                    // reaches this difficulty's max, with 0 or less meaning no cap. Example: a max
                    // of 4 with 4 live entities pauses until UpdateWaveEntities resumes it.
                    if (MinMaxAsCombatValue)
                    {
                        _spawning = MaxCombatValueInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()] <= 0 || _createdWave.LiveCombatValueLeft < MaxCombatValueInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()];
                    }
                    else {
                        _spawning = MaxAmountInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()] <= 0 || _createdWave.LiveEntitiesLeft < MaxAmountInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()];
                    }
                }

            }

            // The slot counts as used whether or not an entity actually spawned.
            _currentSpawnId++;
            if (_currentSpawnId >= _spawnOrder.Count)
            {
                _spawning = false;
                this.Finish();
            }
        }

        /// <summary>
        /// Runs whenever an entity leaves the wave. It resumes spawning once the live total is at
        /// or below the min (or the wave is empty, for a min below 0) and entries remain.
        /// </summary>
        private void UpdateWaveEntities()
        {
            if (MinMaxAsCombatValue)
            {
                // Remaining entries are judged against _totalNumberOfEntitiesToSpawn, which equals
                // _spawnOrder.Count after FillSpawnOrder. Example: a min of 2 with 6 of 10 entries
                // used resumes spawning when live entities fall to 2.
                if (_createdWave.LiveCombatValueLeft <= Mathf.Max(MinCombatValueInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()], 0) && _currentSpawnId < _totalNumberOfEntitiesToSpawn)
                {
                    _spawning = true;
                }
            }
            else {
                if (_createdWave.LiveEntitiesLeft <= Mathf.Max(MinAmountInWaveBasedOnDifficulty[(int)GameManager.GetCurrentInternalDifficulty()], 0) && _currentSpawnId < _totalNumberOfEntitiesToSpawn)
                {
                    _spawning = true;
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (_createdWave != null)
            {
                // Unsubscribing stops later removals from restarting this spawner after the state
                // exits; the Wave's ClearBuffer is then called.
                _createdWave.OnEntityRemovedFromWave -= UpdateWaveEntities;
                _createdWave.ClearBuffer();
            }

        }
    }
}

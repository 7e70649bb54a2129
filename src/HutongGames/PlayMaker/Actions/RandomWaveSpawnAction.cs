/*
 * Spawns a wave of enemies at timed intervals, choosing enemy types by weighted random choice and
 * preferring spawn points that are off screen. On the master client OnEnter precomputes
 * TotalEnemiesToSpawn picks, unless SpawnUntilStateEnds is set, and reserves a buffer on the
 * shared Wave with their summed combat weight. OnUpdate then spawns one entry every
 * SpawnTimeInterval seconds. Spawning pauses once MaxAmountInWave entities are alive and resumes
 * through the Wave's removal event. If a wave is set, a non-master client's first spawn tick
 * finishes the action and marks the wave not cleared.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{

[ActionCategory(ActionCategory.Physics)]
public class RandomWaveSpawnAction : FsmStateAction
{
	[Tooltip("The spawn points to use for this wave spawner")]
	public SpawnPointComponent[] SpawnPoints = new SpawnPointComponent[0];

	[Tooltip("The different types of enemies/Ai to spawn")]
	public WeightedEnemy[] EnemiesToSpawn = new WeightedEnemy[0];

	[Tooltip("The list containing the initial events that have to be sent with the enemies")]
	public FsmEvent[] InitialEnemyEvents = new FsmEvent[0];

	[Tooltip("The interval between 2 enemies within the same wave")]
	public float SpawnTimeInterval = 0.5f;

	[Tooltip("The min amount of enemies that are always active")]
	public int MinAmountInWave = -1;

	/// <summary>
	/// Zero or below means no cap, so spawning never pauses on the live count.
	/// </summary>
	[Tooltip("The max amount of entities to be active at once")]
	public int MaxAmountInWave = -1;

	[Tooltip("The total amount to spawn in 1 wave")]
	public FsmInt TotalEnemiesToSpawn;

	public FsmBool SpawnUntilStateEnds = false;

	[Tooltip("The wave object to spawn them in")]
	public FsmObject WaveObject;

	/// <summary>
	/// Gates OnUpdate; cleared by the live cap or when the order runs out, and set again by
	/// UpdateWaveEntities.
	/// </summary>
	private bool _spawning;

	/// <summary>
	/// ResetPrivateValues does not reset this, so after re-entry the first spawn waits only until
	/// SpawnTimeInterval has passed since the last spawn.
	/// </summary>
	private float _lastSpawnTime;

	private Wave _createdWave;

	/// <summary>
	/// Indices into EnemiesToSpawn, one per enemy to spawn; null in endless mode, where each spawn
	/// picks afresh.
	/// </summary>
	private int[] _spawnOrder;

	private int _currentSpawnId;

	private WeightedEnemy _lastSelectedEntity;

	/// <summary>
	/// Sum of CombatWeight over the precomputed order; it stays 0 in endless mode.
	/// </summary>
	private float _totalCombatWeightToSpawn;

	/// <summary>
	/// Indices of spawn points last seen off screen, kept between calls and refreshed on each
	/// spawn.
	/// </summary>
	private List<int> _validSpawnpoints = new List<int>();

	public override void Reset()
	{
		base.Reset();
		ResetPrivateValues();
	}

	private void ResetPrivateValues()
	{
		_currentSpawnId = 0;
		_totalCombatWeightToSpawn = 0f;
	}

	public override void OnEnter()
	{
		ResetPrivateValues();
		if (SpawnPoints.Length == 0 || EnemiesToSpawn.Length == 0)
		{
			Debug.LogWarning("There is no spawnpoints or entities assigned to the waveSpawner");
			Finish();
			return;
		}
		if (InitialEnemyEvents.Length != EnemiesToSpawn.Length)
		{
			Debug.LogWarning("The initial event list was not filled in (" + base.Fsm.Name + "), solution: Open the Fsm, search this action, click on Add spawnpoint, click on Remove spawnpoint.");
			// The array is resized so that InitialEnemyEvents[entityIndex] always has a slot. A null
			// slot means no initial event is sent.
			InitialEnemyEvents = new FsmEvent[EnemiesToSpawn.Length];
			for (int i = 0; i < InitialEnemyEvents.Length; i++)
			{
				InitialEnemyEvents[i] = null;
			}
		}
		if (WaveObject != null)
		{
			_createdWave = WaveObject.Value as Wave;
			if (_createdWave == null)
			{
				// Without an assigned Wave, a key of the form "<hierarchy path>/<fsm
				// name>/<variable name>" finds or creates a shared wave. The wave is stored back
				// into the variable so that later entries reuse it.
				string waveKey = ZENMERENUtility.GetPathInHierarchy(base.Owner);
				waveKey = waveKey + "/" + base.Fsm.Name;
				waveKey = waveKey + "/" + WaveObject.Name;
				_createdWave = Wave.GetOrCreateWave(waveKey, WaveObject.Name);
				WaveObject.Value = _createdWave;
			}
			_createdWave.OnEntityRemovedFromWave += UpdateWaveEntities;
		}
		// Only the master client builds the spawn order and the wave buffer.
		if (PhotonNetwork.IsMasterClient)
		{
			FillSpawnOrder();
			CreateWaveBuffer();
		}
		_spawning = true;
	}

	protected void CreateWaveBuffer()
	{
		if (_createdWave != null)
		{
			_createdWave.AddBuffer(TotalEnemiesToSpawn.Value, _totalCombatWeightToSpawn);
		}
	}

	protected void FillSpawnOrder()
	{
		if (SpawnUntilStateEnds.Value)
		{
			_spawnOrder = null;
			return;
		}
		_spawnOrder = new int[TotalEnemiesToSpawn.Value];
		// Clearing the last pick lets the first entry be any type.
		_lastSelectedEntity = null;
		for (int i = 0; i < TotalEnemiesToSpawn.Value; i++)
		{
			int entityToSpawn = GetEntityToSpawn();
			_spawnOrder[i] = entityToSpawn;
			_totalCombatWeightToSpawn += EnemiesToSpawn[entityToSpawn].Enemy.GetComponent<CoreEntity>().CombatWeight;
		}
	}

	/// <summary>
	/// Weighted pick in one pass: each candidate replaces the current result with probability
	/// Weight divided by the running total that includes it. For weights 1 and 3, index 0 is always
	/// taken first (Range(0,1) is 0), then index 1 replaces it when Range(0,4) &gt;= 1, which is 3
	/// times in 4. When more than one type exists, the previous pick is skipped, so the same type
	/// does not come twice in a row.
	/// </summary>
	public int GetEntityToSpawn()
	{
		int totalWeight = 0;
		int result = -1;
		for (int i = 0; i < EnemiesToSpawn.Length; i++)
		{
			if (_lastSelectedEntity != null && EnemiesToSpawn[i] == _lastSelectedEntity && EnemiesToSpawn.Length > 1)
			{
				continue;
			}
			if (Random.Range(0, totalWeight + EnemiesToSpawn[i].Weight) >= totalWeight)
			{
				result = i;
			}
			totalWeight += EnemiesToSpawn[i].Weight;
		}
		_lastSelectedEntity = EnemiesToSpawn[result];
		return result;
	}

	public override void OnUpdate()
	{
		if (_spawning && _lastSpawnTime + SpawnTimeInterval <= Time.time)
		{
			SpawnNextEntity();
			_lastSpawnTime = Time.time;
		}
	}

	protected void SpawnNextEntity()
	{
		if (!GGWPUNRoomManager.IsMasterClient)
		{
			if (_createdWave != null)
			{
				Finish();
				_createdWave.MarkWaveNotCleared();
			}
			return;
		}
		// In endless mode the type is chosen now; otherwise it is read from the precomputed order.
		int entityIndex = ((_spawnOrder != null) ? _spawnOrder[_currentSpawnId] : GetEntityToSpawn());
		int validSpawnpoint = GetValidSpawnpoint();
		SpawnPointComponent spawnPointComponent = SpawnPoints[validSpawnpoint];
		if (EnemiesToSpawn[entityIndex] != null && EnemiesToSpawn[entityIndex].Enemy != null)
		{
			CoreEntity coreEntity = spawnPointComponent.SpawnEntity(EnemiesToSpawn[entityIndex].Enemy.GetComponent<CoreEntity>());
			if (InitialEnemyEvents[entityIndex] != null)
			{
				coreEntity.GetComponent<PlayMakerFSM>().SendEvent(InitialEnemyEvents[entityIndex].Name);
			}
			if (_createdWave != null)
			{
				_createdWave.AddEntity(coreEntity);
				// With MaxAmountInWave 3, spawning pauses as soon as 3 entities are alive.
				_spawning = MaxAmountInWave <= 0 || _createdWave.LiveEntitiesLeft < MaxAmountInWave;
			}
			Debug.Log("Spawned " + coreEntity, base.Owner.gameObject);
		}
		_currentSpawnId++;
		// The counter advances even when the entry has no enemy, so with Total 5 the action
		// finishes after the fifth tick.
		if (!SpawnUntilStateEnds.Value && _currentSpawnId >= _spawnOrder.Length)
		{
			Debug.Log("Spawned all enemies in list, finishing action", base.Owner.gameObject);
			_spawning = false;
			Finish();
		}
	}

	/// <summary>
	/// A point counts as on screen only when its viewport x and y are strictly between 0 and 1.
	/// When every point is visible, any spawn point may be chosen at random.
	/// </summary>
	protected int GetValidSpawnpoint()
	{
		for (int i = 0; i < SpawnPoints.Length; i++)
		{
			if (SpawnPoints[i])
			{
				Vector3 viewportPoint = Camera.main.WorldToViewportPoint(SpawnPoints[i].transform.position);
				bool isOnScreen = viewportPoint.x > 0f && viewportPoint.x < 1f && viewportPoint.y > 0f && viewportPoint.y < 1f;
				if (!isOnScreen && !_validSpawnpoints.Contains(i))
				{
					_validSpawnpoints.Add(i);
				}
				else if (isOnScreen && _validSpawnpoints.Contains(i))
				{
					_validSpawnpoints.Remove(i);
				}
			}
		}
		int result = -1;
		if (_validSpawnpoints.Count > 0)
		{
			result = _validSpawnpoints[Random.Range(0, _validSpawnpoints.Count)];
		}
		else
		{
			result = Random.Range(0, SpawnPoints.Length);
		}
		return result;
	}

	public void UpdateWaveEntities()
	{
		// Spawning resumes when live entities drop below MinAmountInWave, or once the wave is empty
		// when it is 0 or less, provided enemies remain or the mode is endless.
		if (_createdWave.LiveEntitiesLeft < Mathf.Max(MinAmountInWave, 1) && (SpawnUntilStateEnds.Value || _currentSpawnId < TotalEnemiesToSpawn.Value))
		{
			_spawning = true;
		}
	}

	public override void OnExit()
	{
		base.OnExit();
		if (_createdWave != null)
		{
			_createdWave.OnEntityRemovedFromWave -= UpdateWaveEntities;
			// Pairs with the AddBuffer call made in OnEnter.
			_createdWave.ClearBuffer();
		}
	}
}
}

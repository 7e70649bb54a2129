using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary> Manager class for DamageZoneProjectiles, ensures only one object applies damage </summary>
public class DamageZoneProjectileManager : MonoBehaviour
{
	public static DamageZoneProjectileManager Instance
	{
		get
		{
			if (_instance == null)
			{
				LevelManager levelManager = LevelManager.Instance;

				//Try to create one on the LevelManager if we couldn't find one
				if (levelManager)
				{
					// The component is added to the LevelManager object and returns null when
					// there is no level manager.
					_instance = levelManager.gameObject.AddComponent<DamageZoneProjectileManager>();
				}
			}

			return _instance;
		}
	}
	
	/// <summary> Contains pool ids of projectiles affecting entities, we use this to only damage an object once per projectile type </summary>
	protected static Dictionary<string, Dictionary<CoreEntity, Dictionary<HealthComponentProxy, List<DamageZoneProjectileComponent>>>> _damageDictionary
		= new Dictionary<string, Dictionary<CoreEntity, Dictionary<HealthComponentProxy, List<DamageZoneProjectileComponent>>>>();

	/// <summary> Contains for each entity all pool id's, and for each pool id the time of the next damage tick </summary>
	protected Dictionary<CoreEntity, Dictionary<string, float>> _timers = new Dictionary<CoreEntity, Dictionary<string, float>>();

	protected static DamageZoneProjectileManager _instance = null;

	protected void Awake()
	{
		// A duplicate removes only the component, not the GameObject it sits on.
		if (_instance)
		{
			Destroy(this);
			return;
		}

		_instance = this;
	}

	protected void Update()
	{
		// The keys are copied with ToList because DamageEntity can change the dictionaries while
		// they are iterated.
		foreach (CoreEntity key in _timers.Keys.ToList())
		{
			if (!_timers.ContainsKey(key))
				continue;

			foreach (string id in _timers[key].Keys.ToList())
			{
				if (_timers.ContainsKey(key) && _timers[key].ContainsKey(id) && _timers[key][id] <= Time.time)
				{
					DamageEntity(key, id);
				}
			}
		}
	}

	#region Register/Unregister that this class should listen to the delegates of these projectiles

	/// <summary> Adds a damage zone projectile to our list of objects that create damage </summary>
	/// <param name="poolId"> Pool Id of the projectile that entered the box collider </param>
	/// <param name="projectile"> The projectile that has entered the box collider </param>
	public static void LinkDamageZoneProjectileDelegates(string poolId, DamageZoneProjectileComponent projectile)
	{
		if (Instance)
		{
			Instance.LinkDamageZoneProjectileDelegate_Internal(poolId, projectile);
		}
		else
		{
			Debug.LogWarning("DamageZoneProjectileManager :: Attempted to link damage zone projectile delegate, but instance was not valid!");
		}
	}

	/// <summary> Adds a damage zone projectile to this class's listener list </summary>
	/// <param name="poolId"> Pool Id of the projectile that entered the box collider </param>
	/// <param name="projectile"> The projectile that has entered the box collider </param>
	public void LinkDamageZoneProjectileDelegate_Internal(string poolId, DamageZoneProjectileComponent projectile)
	{
		projectile.EntityEnter += CollisionEnter;
		projectile.EntityExit += CollisionExit;
	}

	/// <summary> Removes a damage zone projectile to our list of objects that create damage </summary>
	/// <param name="poolId"> Pool Id of the projectile that entered the box collider </param>
	/// <param name="projectile"> The projectile that has entered the box collider </param>
	public static void UnlinkDamageZoneProjectileDelegates(string poolId, DamageZoneProjectileComponent projectile)
	{
		if (Instance)
		{
			Instance.UnlinkDamageZoneProjectileDelegates_Internal(poolId, projectile);
		}
		else
		{
			Debug.LogWarning("DamageZoneProjectileManager :: Attempted to unlink damage zone projectile delegate, but instance was not valid!");
		}
	}

	/// <summary> Removes a damage zone projectile to our list of objects that create damage </summary>
	/// <param name="poolId"> Pool Id of the projectile that entered the box collider </param>
	/// <param name="projectile"> The projectile that has entered the box collider </param>
	public void UnlinkDamageZoneProjectileDelegates_Internal(string poolId, DamageZoneProjectileComponent projectile)
	{
		projectile.EntityEnter -= CollisionEnter;
		projectile.EntityExit -= CollisionExit;
	}
	#endregion

	#region Register/Unregister damage zone projectiles

	/// <summary> Adds a damage zone projectile to our list of objects that create damage </summary>
	/// <param name="proxy"> Proxy of the healthcomponent that was located on the entity </param>
	/// <param name="entity"> CoreEntity object the projectile has touched </param>
	/// <param name="projectile"> The projectile that has entered the box collider </param>
	protected void CollisionEnter(HealthComponentProxy proxy, CoreEntity entity, DamageZoneProjectileComponent projectile)
	{
		string poolId = projectile.PoolID;

		// Make sure our dictionary contains the poolId, CoreEntity, HealthComponent Proxy and if not add it.
		if (!_damageDictionary.ContainsKey(poolId))
		{
			var newPoolDict
				= new Dictionary<CoreEntity, Dictionary<HealthComponentProxy, List<DamageZoneProjectileComponent>>>();

			_damageDictionary.Add(poolId, newPoolDict);
		}

		if (!_damageDictionary[poolId].ContainsKey(entity))
		{
			var newEntityDict
				= new Dictionary<HealthComponentProxy, List<DamageZoneProjectileComponent>>();

			_damageDictionary[poolId].Add(entity, newEntityDict);
		}

		if (!_damageDictionary[poolId][entity].ContainsKey(proxy))
		{
			var newDamageZoneProjectileComponentList = new List<DamageZoneProjectileComponent>();

			newDamageZoneProjectileComponentList.Add(projectile);

			_damageDictionary[poolId][entity].Add(proxy, newDamageZoneProjectileComponentList);
			// A controller for this health component was not found so add, else add controller to existing link
		}
		else
		{
			_damageDictionary[poolId][entity][proxy].Add(projectile);
		}

		// Only the first projectile of a pool to touch an entity deals immediate damage; more
		// overlaps of the same pool add nothing.
		RegisterTimer(entity, poolId);
	}

	/// <summary> Method that will be called when a projectile linked to this reduces the amount of controllers to 0 </summary>
	/// <param name="proxy"> Proxy of the HealthComponent that was removed. </param>
	/// <param name="entity"> The owner of the HealthComponent that was removed. </param>
	protected void CollisionExit(HealthComponentProxy proxy, CoreEntity entity, DamageZoneProjectileComponent projectile)
	{
		string poolId = projectile.PoolID;

		// Attempt to find and remove entity.
		if (_damageDictionary.ContainsKey(poolId))
		{
			if (_damageDictionary[poolId].ContainsKey(entity))
			{
				//If the healthcomponent doesn't exist, just remove its owner from the list
				if (_damageDictionary[poolId][entity].ContainsKey(proxy))
				{
					_damageDictionary[poolId][entity][proxy].Remove(projectile);

					// Remove HealthComponent from dictionary.
					if(_damageDictionary[poolId][entity][proxy].Count == 0)
					{
						_damageDictionary[poolId][entity].Remove(proxy);
					}
				}

				// Remove CoreEntity if zero controllers.
				if (_damageDictionary[poolId][entity].Count == 0)
				{
					_damageDictionary[poolId].Remove((entity));
					// The timer is dropped only once no proxies of this pool remain on the entity,
					// so damage continues while any projectile of the pool still overlaps it.
					UnregisterTimer(entity, poolId);
				}
			}

			// Remove CoreEntity if zero controllers.
			if (_damageDictionary[poolId].Count == 0)
			{
				_damageDictionary.Remove(poolId);
			}
		}
	}

	/// <summary> Registers a timer for the input entity, damages it instantly </summary>
	/// <param name="entity"> Entity to damage </param>
	/// <param name="poolId"> PoolId of our projectile </param>
	protected void RegisterTimer(CoreEntity entity, string poolId)
	{
		//Create a new dictionary and timer in the entry doesn't exist yet
		if (!_timers.ContainsKey(entity))
		{
			var newPoolTimerKeyDict = new Dictionary<string, float>();

			_timers.Add(entity, newPoolTimerKeyDict);
		}

		//We set a new timer for the given pool key. This timer will count down in update
		if (!_timers[entity].ContainsKey(poolId))
		{
			// Time 0 marks the timer as due; DamageEntity then moves it forward by the interval.
			_timers[entity].Add(poolId, 0f);

			//Damage the entity, it's safe to damage at this point
			DamageEntity(entity, poolId);
		}
	}

	/// <summary> Unregisters a timer from an entity </summary>
	/// <param name="entity"> Entity to remove the timer from </param>
	/// <param name="poolId"> PoolId of our timer to remove </param>
	protected void UnregisterTimer(CoreEntity entity, string poolId)
	{
		_timers[entity]?.Remove(poolId);

		if (_timers[entity]?.Count == 0)
		{
			_timers.Remove(entity);
		}
	}

	/// <summary> Damages the input entity, the damage is based on the input projectile. Also handles the pool timer </summary>
	/// <param name="entity"> Entity to damage </param>
	/// <param name="poolId"> PoolId of our projectile </param>
	protected void DamageEntity(CoreEntity entity, string poolId)
	{
		Vector2 colliderDirection = Vector2.zero;
		bool validProjectile = false;

		// Get first projectile in list to do math that each individual projectile uses,
		// since we only want this damage once per colliding projectile pool.
		if (!entity || !_damageDictionary.ContainsKey(poolId)
		    || !_damageDictionary[poolId].ContainsKey(entity))
		{
			return;
		}

		DamageZoneProjectileComponent projectile = null;

		// Set first valid projectile as the damage delegate
		foreach (KeyValuePair<HealthComponentProxy, List<DamageZoneProjectileComponent>> controllerProjectilePair in _damageDictionary[poolId][entity])
		{
			if (controllerProjectilePair.Value != null && controllerProjectilePair.Value.Count > 0)
			{
				validProjectile = true;
				// Damage settings come from the first projectile that is still listed, so every
				// projectile in a pool is expected to share the same settings.
				projectile = controllerProjectilePair.Value[0];
				break;
			}
		}

		if (!validProjectile)
			return;

		// Calculate collider direction based on damage diretion enum.
		switch (projectile.DamageZoneDirection)
		{
			case DamageZoneDirection.AwayFromPoint:
				colliderDirection
					= (entity.transform.position - ((Vector3)projectile.DamageZoneDirectionValue + transform.position))
					.normalized;
				break;
			case DamageZoneDirection.TowardsPoint:
				colliderDirection
					= (((Vector3)projectile.DamageZoneDirectionValue + transform.position) - entity.transform.position)
					.normalized;
				break;
			case DamageZoneDirection.InDirection:
				colliderDirection = projectile.DamageZoneDirectionValue.normalized;
				break;
		}

		// Assemble damage packet before damaging
		if (projectile.Weapon)
		{
			projectile.Damage.DamageWeaponHash = projectile.Weapon.UniqueHash;
		}

		// Apply damage and gameffect to player
		projectile.Damage.Hit(entity, projectile.Owner, colliderDirection, default);
		projectile.OnDamageFX
			?.SpawnFX(entity.HasAimingComponent ? entity.AimingComponent.SensePosition
				          : (Vector2)entity.transform.position, Quaternion.identity);

		// Start cooldown after damaging
		if (_timers.ContainsKey(entity)
		    && _timers[entity].ContainsKey(poolId))
		{
			// The next tick is due after DamageInterval; for example an interval of 0.5 at time 10
			// gives the next hit at 10.5.
			_timers[entity][poolId] = Time.time + projectile.DamageInterval;
		}
		else
		{
			Debug.LogWarning("Timer was lost for one of the Damagezone Projectiles");
		}
	}
	#endregion
}

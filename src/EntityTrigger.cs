/*
 * Tracks which CoreEntity instances that pass a team bitmask and a tag filter are inside a 2D
 * trigger collider, and raises enter, leave and empty events. In RequireAll mode the enter event
 * fires only when the inside count reaches the number of eligible entities counted from
 * CoreEntity.All, and the leave event fires when the count first drops below that number. Without
 * RequireAll, every entry and exit fires. With LocalOnly set, non-local entities are parked in a
 * separate set instead of being counted, and subclasses that return true from
 * FlipLocalOnlyWhenDead move them in and out as the local player unregisters and registers.
 * Subclasses react through the TriggerEntered, TriggerLeft and TriggerStayed hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntityTrigger : MonoBehaviour
{
	public delegate void TriggerEmpty();

	public delegate void TriggerEnter(CoreEntity entity);

	public delegate void TriggerLeave(CoreEntity entity);

	[Header("Trigger filter settings")]
	[BitMask(typeof(EntityTeam))]
	public EntityTeam TeamFilter = (EntityTeam)31;

	[Header("Trigger Validation")]
	[Tooltip("When we check for all matching we only fire the Entered event if all matching entities are inside the trigger and the Exit event if the entire trigger is empty")]
	public bool RequireAll = true;

	[Header("Hacky Fix")]
	public bool AutoAddPlayerFilterWhenPlayerTeamOnly = true;

	/// <summary>
	/// Entities currently counted as inside. It is a HashSet, so a second enter for the same entity
	/// is ignored.
	/// </summary>
	protected HashSet<CoreEntity> _enteredEntities = new HashSet<CoreEntity>();

	/// <summary>
	/// Non-local entities that passed the filters while LocalOnly was set, kept here so they can be
	/// counted if LocalOnly is later turned off.
	/// </summary>
	protected HashSet<CoreEntity> _enteredNonLocalEntities = new HashSet<CoreEntity>();

	public TriggerEnter TriggerEnterEvent;

	public TriggerLeave TriggerLeaveEvent;

	public TriggerEmpty TriggerEmptyEvent;

	[Header("Entity Tag Filter")]
	public bool RequireAllTags;

	public EntityTag EntityTagFilter;

	[Tooltip("Whether this trigger box should tell the player that you need to wait for everyone to get there or not, does nothing when Require All is set to false")]
	public bool ShowWaitingMessage;

	[Tooltip("Only trigger on Local entities, that means masterclient for enemies or the owning player client for player characters")]
	public bool LocalOnly;

	[Header("Other")]
	[Tooltip("Tag that can be used by certain components to determine which type of trigger this is")]
	public EntityTag TriggerTag;

	[Header("Debug", order = 0)]
	public bool Verbose;

	/// <summary>
	/// The number of eligible entities the inside count must reach in RequireAll mode. It starts at
	/// 0, which keeps AllMatchingEntitiesAreInside false until the first recount.
	/// </summary>
	protected int _currentActiveAmountOfEntityType;

	private void Awake()
	{
		// This is an exact equality test, so a filter that combines the player team with other
		// team bits does not get the tag added.
		if (AutoAddPlayerFilterWhenPlayerTeamOnly && TeamFilter == EntityTeam.ET_TEAM_1_Players)
		{
			EntityTagFilter.AddTag("Player");
		}
	}

	protected virtual void Start()
	{
		if (RequireAll)
		{
			// These subscriptions let the eligible count be recomputed when players join or leave.
			// If LevelManager does not exist yet, they are skipped for this trigger's whole
			// lifetime.
			if (LevelManager.Instance)
			{
				LevelManager.Instance.OnPlayerUnregistered += OnPlayerUnregistered;
				LevelManager.Instance.OnPlayerRegistered += OnPlayerRegistered;
			}
			else
			{
				Debug.LogWarning("EntityTrigger :: Attempted to register OnPlayerUnregistered to LevelManager, but LevelManager instance did not exist (yet)!");
			}
		}
	}

	/// <summary>
	/// Subclasses return true to drop LocalOnly while the local player is unregistered and to
	/// restore it when that player registers again.
	/// </summary>
	protected virtual bool FlipLocalOnlyWhenDead()
	{
		return false;
	}

	protected void OnPlayerUnregistered(CoreEntity player)
	{
		if (player == null)
		{
			return;
		}
		// Parked non-local entities are replayed through EntityEntered so that they count now that
		// LocalOnly is off.
		if (FlipLocalOnlyWhenDead() && player.IsLocal)
		{
			LocalOnly = false;
			foreach (CoreEntity enteredNonLocalEntity in _enteredNonLocalEntities)
			{
				EntityEntered(enteredNonLocalEntity);
			}
			_enteredNonLocalEntities.Clear();
		}
		// Skips the recount when the unregistered player is still inside or when nothing is
		// inside.
		if (!base.enabled || _enteredEntities.Contains(player) || _enteredEntities.Count <= 0)
		{
			return;
		}
		// Example: three eligible players, two of them inside. If the recount drops to 2 after the
		// outside player unregisters, then 2 >= 2 and the enter event fires even though nobody
		// moved.
		bool bAllEntitiesWereInside = AllMatchingEntitiesAreInside();
		_currentActiveAmountOfEntityType = CalculateCurrentAmountOfEligibleEntities();
		bool bAllEntitiesAreInside = AllMatchingEntitiesAreInside();
		if (!bAllEntitiesWereInside && bAllEntitiesAreInside)
		{
			// HashSet order is unspecified, so this picks an arbitrary entity that is inside, not
			// necessarily the latest one to enter.
			CoreEntity coreEntity = _enteredEntities.Last();
			TriggerEnterEvent?.Invoke(coreEntity);
			TriggerEntered(coreEntity);
			if (ShowWaitingMessage)
			{
				foreach (CoreEntity enteredEntity in _enteredEntities)
				{
					if (enteredEntity && enteredEntity.HasOwner && enteredEntity.IsLocal)
					{
						PlayerInformationBar.ClearPlayerInformationCard(enteredEntity.Owner, this);
					}
				}
			}
		}
	}

	protected void OnPlayerRegistered(CoreEntity player)
	{
		if (!FlipLocalOnlyWhenDead() || !player.IsLocal)
		{
			return;
		}
		// Moves non-local entities out of the counted set. Each is first recorded in the parked
		// set. EntityLeft then removes it from both sets, because LocalOnly is now true. UnionWith
		// restores the parked copies afterwards. The list copy allows the sets to change during
		// the loop.
		LocalOnly = true;
		foreach (CoreEntity enteredEntity in _enteredEntities)
		{
			if (enteredEntity && !enteredEntity.IsLocal)
			{
				_enteredNonLocalEntities.Add(enteredEntity);
			}
		}
		List<CoreEntity> nonLocalEntities = _enteredNonLocalEntities.ToList();
		for (int i = nonLocalEntities.Count - 1; i >= 0; i--)
		{
			EntityLeft(nonLocalEntities[i], nonLocalEntities[i].photonView.ViewID);
		}
		_enteredNonLocalEntities.UnionWith(nonLocalEntities);
	}

	protected virtual void OnTriggerEnter2D(Collider2D collision)
	{
		CoreEntity entity = collision.GetComponent<CoreEntity>();
		if (entity)
		{
			// Entities that fail the team bitmask or the tag filter are ignored entirely: they are
			// neither counted nor parked.
			if (!Bitmask.CompareBitmask(entity.EntityTeam, TeamFilter) || !entity.HasTag(EntityTagFilter, RequireAllTags))
			{
				return;
			}
			if (LocalOnly && !entity.IsLocal)
			{
				_enteredNonLocalEntities.Add(entity);
			}
			else
			{
				EntityEntered(entity);
			}
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D collision)
	{
		CoreEntity entity = collision.GetComponent<CoreEntity>();
		if (entity)
		{
			// Exits skip the team and tag filters. EntityLeft matches entries by Photon view ID.
			EntityLeft(entity, entity.photonView.ViewID);
		}
	}

	protected virtual void EntityEntered(CoreEntity entity)
	{
		// Captured before the set changes so that the move into all-inside can be detected.
		bool bAllEntitiesWereInside = AllMatchingEntitiesAreInside();
		if (entity == null)
		{
			return;
		}
		// Add returns false for an entity already inside, so a duplicate enter fires nothing. The
		// entity's own callback still runs while this component is disabled.
		if (_enteredEntities.Add(entity))
		{
			entity.OnEnteredEntityTrigger?.Invoke(entity, TriggerTag);
			if (!base.enabled)
			{
				return;
			}
			// Example: with three eligible entities, the third to enter makes 3 >= 3, so only that
			// entry fires the enter event.
			if (RequireAll)
			{
				_currentActiveAmountOfEntityType = CalculateCurrentAmountOfEligibleEntities();
				bool bAllEntitiesAreInside = AllMatchingEntitiesAreInside();
				if (!bAllEntitiesWereInside && bAllEntitiesAreInside)
				{
					TriggerEnterEvent?.Invoke(entity);
					TriggerEntered(entity);
				}
				if (!ShowWaitingMessage)
				{
					return;
				}
				// Once everyone is inside, each local owner's waiting card is cleared. Otherwise
				// the entering local owner is shown the waiting-for-players card.
				if (bAllEntitiesAreInside)
				{
					{
						foreach (CoreEntity enteredEntity in _enteredEntities)
						{
							if (enteredEntity && enteredEntity.HasOwner && enteredEntity.IsLocal)
							{
								PlayerInformationBar.ClearPlayerInformationCard(enteredEntity.Owner, this);
							}
						}
						return;
					}
				}
				if (!entity.HasOwner || !entity.IsLocal)
				{
					return;
				}
				PlayerInfoCardMessage playerInfoCardMessage = PlayerInformationBar.ShowPlayerInformationCard(entity.Owner, GlobalReferences.DefaultPlayerCard.GetComponent<PlayerInfoCardMessage>(), this, GlobalReferences.DefaultWaitingForPlayersText.mTerm);
				PlayerInformationBar.SetPlayerInformationCardType(entity.Owner, false);
				if (playerInfoCardMessage)
				{
					playerInfoCardMessage.SetMessage(GlobalReferences.DefaultWaitingForPlayersText);
				}
			}
			else
			{
				// Without RequireAll, every new entry fires.
				TriggerEnterEvent?.Invoke(entity);
				TriggerEntered(entity);
			}
		}
	}

	protected virtual void EntityLeft(CoreEntity entity, int viewId)
	{
		// Snapshot taken before removal so that the drop out of all-inside can be detected.
		bool bAllEntitiesWereInside = AllMatchingEntitiesAreInside();
		if (ShowWaitingMessage && entity && entity.HasOwner && entity.IsLocal)
		{
			PlayerInformationBar.ClearPlayerInformationCard(entity.Owner, this);
		}
		if (LocalOnly && entity && !entity.IsLocal)
		{
			_enteredNonLocalEntities.Remove(entity);
		}
		// Removal matches by view ID and also drops destroyed entries. When nothing was removed,
		// no event fires.
		if (_enteredEntities.RemoveWhere((CoreEntity e) => !e || e.photonView.ViewID == viewId) <= 0)
		{
			return;
		}
		if (!base.enabled)
		{
			return;
		}
		// The empty event fires whether or not RequireAll is set.
		if (_enteredEntities.Count <= 0)
		{
			TriggerEmptyEvent?.Invoke();
		}
		if (RequireAll)
		{
			_currentActiveAmountOfEntityType = CalculateCurrentAmountOfEligibleEntities();
			bool bAllEntitiesAreInside = AllMatchingEntitiesAreInside();
			// Only the first departure from a full group fires the leave event; later departures
			// do not.
			if (bAllEntitiesWereInside && !bAllEntitiesAreInside)
			{
				TriggerLeaveEvent?.Invoke(entity);
				TriggerLeft(entity);
			}
		}
		else
		{
			TriggerLeaveEvent?.Invoke(entity);
			TriggerLeft(entity);
		}
	}

	/// <summary>
	/// Requires a positive target, so with no eligible entities nothing counts as all inside.
	/// Example: 4 inside with a target of 3 gives true.
	/// </summary>
	protected bool AllMatchingEntitiesAreInside()
	{
		return _enteredEntities.Count >= _currentActiveAmountOfEntityType && _currentActiveAmountOfEntityType > 0;
	}

	/// <summary>
	/// Counts the entities in CoreEntity.All whose team matches the bitmask. It applies the
	/// LocalOnly check, and applies the tag check only when the tag filter has tags. When neither
	/// check applies, whole team sets are counted.
	/// </summary>
	protected int CalculateCurrentAmountOfEligibleEntities()
	{
		int count = 0;
		Func<CoreEntity, bool> predicate = null;
		if (LocalOnly)
		{
			if (EntityTagFilter.Tags.Count > 0)
			{
				predicate = (CoreEntity entity) => entity.IsLocal && entity.HasTag(EntityTagFilter, RequireAllTags);
			}
			else
			{
				predicate = (CoreEntity entity) => entity.IsLocal;
			}
		}
		else if (EntityTagFilter.Tags.Count > 0)
		{
			predicate = (CoreEntity entity) => entity.HasTag(EntityTagFilter, RequireAllTags);
		}
		foreach (KeyValuePair<EntityTeam, HashSet<CoreEntity>> teamEntities in CoreEntity.All)
		{
			if (Bitmask.CompareBitmask(teamEntities.Key, TeamFilter))
			{
				if (predicate == null)
				{
					count += teamEntities.Value.Count;
				}
				else
				{
					count += teamEntities.Value.Count(predicate);
				}
			}
		}
		return count;
	}

	public int AmountOfEntitiesInside()
	{
		return _enteredEntities.Count;
	}

	/// <summary>
	/// Calls TriggerStayed for each counted entity on every frame.
	/// </summary>
	private void Update()
	{
		foreach (CoreEntity enteredEntity in _enteredEntities)
		{
			TriggerStayed(enteredEntity);
		}
	}

	protected void LogVerbose(string message)
	{
	}

	protected virtual void TriggerEntered(CoreEntity entity)
	{
	}

	protected virtual void TriggerLeft(CoreEntity entity)
	{
	}

	protected virtual void TriggerStayed(CoreEntity entity)
	{
	}

	/// <summary>
	/// All-inside implies at least one entity is inside, so this returns true exactly when the
	/// counted set is not empty.
	/// </summary>
	public bool IsTriggerEntered()
	{
		if ((!RequireAll || !AllMatchingEntitiesAreInside()) && AmountOfEntitiesInside() <= 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True when the set is empty, or, in RequireAll mode, whenever not everyone is inside.
	/// </summary>
	public bool IsTriggerLeft()
	{
		if ((!RequireAll || AllMatchingEntitiesAreInside()) && !IsTriggerEmpty())
		{
			return false;
		}
		return true;
	}

	public bool IsTriggerEmpty()
	{
		return _enteredEntities.Count <= 0;
	}

	/// <summary>
	/// Mirrors the subscriptions made in Start.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (RequireAll && LevelManager.Instance)
		{
			LevelManager.Instance.OnPlayerUnregistered -= OnPlayerUnregistered;
			LevelManager.Instance.OnPlayerRegistered -= OnPlayerRegistered;
		}
	}
}

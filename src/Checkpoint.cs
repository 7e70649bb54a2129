using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A campaign save point. Checkpoints form a backwards chain through PreviousCheckpoint, and
/// activating one completes every earlier unactivated link.
/// </summary>
public class Checkpoint : MonoBehaviour
{
	public delegate void OnActivatedCheckpointEvent(int CheckpointUniqueId);

	[Tooltip("Unique identifier for this checkpoint, should always be higher than the ID on the previous checkpoint")]
	public int CheckpointUniqueId;

	[Tooltip("The previous checkpoint, this allows us to link checkpoints in a chain")]
	public Checkpoint PreviousCheckpoint;

	[Tooltip("The individual level sections between this checkpoint and the previous checkpoint")]
	public List<LevelSection> LinkedLevelSections = new List<LevelSection>();

	[Header("Events")]
	public OnActivatedCheckpointEvent OnActivatedCheckpoint;

	public static OnActivatedCheckpointEvent OnActivatedCheckpointGlobal;

	protected static int _lastActivatedCheckpointID = -1;

	public static int LastActivatedCheckpointID
	{
		get
		{
			// Online, the room property is the source of truth and overwrites the cached value on
			// every read; offline or in the editor, local save data is used, with -1 meaning none.
			if (Application.isPlaying && !GGWPUNConnectionManager.IsInOfflineMode)
			{
				_lastActivatedCheckpointID = GGWPUNRoomManager.GetCustomProperty<int>("C4");
			}
			else
			{
				_lastActivatedCheckpointID = SaveData.GetInt(SaveDataDefines.LastActiveCheckpoint, -1);
			}

			return _lastActivatedCheckpointID;
		}
		set
		{
			_lastActivatedCheckpointID = value;
			SaveData.SetInt(SaveDataDefines.LastActiveCheckpoint, value);
			// The setter always writes local save data, and also writes the room property when
			// online, so both places stay in step.
			if (Application.isPlaying && !GGWPUNConnectionManager.IsInOfflineMode)
			{
				GGWPUNRoomManager.SetCustomProperty("C4", value);
			}
		}
	}

	public bool Activated { get; protected set; }

	public void CompleteLevelSections()
	{
		// Earlier checkpoints complete first, so sections are completed in chain order from the
		// start.
		RecursivelyCompleteLevelSections();

		foreach (LevelSection levelSection in LinkedLevelSections)
		{
			levelSection.Complete();
		}

		ActivateCheckpoint(true);
	}

	/// <param name="loading">If we activate it while loading, don't get new state</param>
	public virtual void ActivateCheckpoint(bool loading)
	{
		// This only happens if the MasterclientLoop calls this during a frame that is not the same as the callback
		if (Activated)
		{
			Debug.LogWarning("Attempted to activate a previously active checkpoint");
			return;
		}

		// Set before recursing, so a chain that loops back to this checkpoint stops here.
		Activated = true;

		// Double check all other sections that probably should have been completed already are in fact completed (e.g. when spamming through checkpoints)
		RecursivelyCompleteLevelSections();

		// Note that this is a base checkpoint class, so specific checkpoints should override this function to save their proper stuff.
		if (CheckpointUniqueId > LastActivatedCheckpointID)
        {
            LastActivatedCheckpointID = CheckpointUniqueId;
        }

		OnActivatedCheckpoint?.Invoke(CheckpointUniqueId);
		OnActivatedCheckpointGlobal?.Invoke(CheckpointUniqueId);

		if(!loading)
		{
			foreach (ZENMERENPlayer player in GameManager.LocalPlayers)
			{
				// The guard checks slot 0 of the active weapons, but the saved ammo comes from the
				// equipped PhysicsProjectile weapon; one key per local player index.
				if (player && player.PlayerCharacter && player.PlayerCharacter.WeaponManagerComponent.ActiveWeapons[0])
				{
					SaveData.SetInt(SaveDataDefines.SavedStikkBombAmmoRemaining + player.LocalPlayerIndex.ToString(), player.PlayerCharacter.WeaponManagerComponent.GetEquippedWeapon(WeaponCategory.PhysicsProjectile).TotalAmmoRemaining);
				}
			}
		}
	}

	private void RecursivelyCompleteLevelSections()
    {
		if (PreviousCheckpoint && !PreviousCheckpoint.Activated)
		{
			// Go backwards through the checkpoint chain until we reach a checkpoint whose prior is the start or unactivated
			PreviousCheckpoint.CompleteLevelSections();
		}
	}

	public static Checkpoint FindCheckpointWithID(int uniqueID)
	{
		Checkpoint[] checkpoints = FindObjectsOfType<Checkpoint>();
		for(int i = 0; i < checkpoints.Length; ++i)
        {
			if(checkpoints[i].CheckpointUniqueId == uniqueID)
            {
				return checkpoints[i];
            }
        }

		Debug.LogWarning("Failed to find checkpoint with ID " + uniqueID);
		return null;
	}

	public static Checkpoint FindLastActivatedCheckpoint()
	{
		Checkpoint mostProgressedCheckpoint = null;
		foreach (Checkpoint checkpoint in FindObjectsOfType<Checkpoint>())
		{
			if (checkpoint.CheckpointUniqueId == LastActivatedCheckpointID)
			{
				return checkpoint;
			}

			// When the saved ID is not found, the lowest-ID checkpoint is chosen, in effect the
			// start of the level.
			if (mostProgressedCheckpoint == null || checkpoint.CheckpointUniqueId < mostProgressedCheckpoint.CheckpointUniqueId)
			{
				mostProgressedCheckpoint = checkpoint;
			}
		}

		return mostProgressedCheckpoint;
	}

	public static void ResetLastActivatedCheckpoint()
	{
		LastActivatedCheckpointID = -1;
		// Clears the per-player ammo keys for local indices 0 to 3.
		for(int i = 0; i < 4; ++i)
        {
			if(SaveData.HasKey(SaveDataDefines.SavedStikkBombAmmoRemaining + i.ToString()))
            {
				SaveData.DeleteKey(SaveDataDefines.SavedStikkBombAmmoRemaining + i.ToString());
			}
        }
    }
}

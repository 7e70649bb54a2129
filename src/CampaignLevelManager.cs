using System;
using System.Collections;
using System.Linq;
using Photon.Pun;
using Rewired;
using UnityEngine;

/// <summary> Level manager for campaign levels, gives the players their information bars and spawns players for them </summary>
public class CampaignLevelManager : LevelManager
{
	[Header("Campaign Settings")]
	/// <summary> The time between the loss of all players, until we allow players to press a button to respawn </summary>
	public float TimetillAllowRespawn = 5f;

	/// <summary> When a player respawns, they are invulnerable for this amount of seconds </summary>
	public float InvulnerableDuration = 2f;

	/// <summary> Time between the failure and restart of the level </summary>
	protected const float TIME_TILL_LEVEL_RESET_AFTER_PLAYER_LOSS = 4f;

	/// <summary> The time between the message "Wait for respawn" moves away and "Press Start" comes up </summary>
	protected const float RESPAWN_MESSAGE_SWAP_DELAY = 0.2f;

	/// <summary> The last checkpoint that this player has touched </summary>
	protected Checkpoint _lastActivatedCheckpoint;

	/// <summary> Canvas extension </summary>
	[SerializeField]
	protected GameObject _canvasExtension;

	#region Initialization

	/// <summary> Called on initialization before StartClient </summary>
	protected override void PreStartClient()
	{
		// Subscribes to join and leave before StartClient runs, so a player who joins during the
		// initial spawn loop still gets a character; OnDestroy removes both handlers.
		base.PreStartClient();
		GameManager.OnPlayerJoined += SpawnCampaignPlayerCharacter;
		GameManager.OnPlayerLeft += CheckIfResetIsNeededAfterLeave;
	}

	/// <summary> Called on initialization, after spawning the level and players, when the clients arrives on the scene </summary>
	protected override void StartClient()
	{
		base.StartClient();

		//Find the last activated checkpoint, since that's where the players need to spawn. We don't use the CheckpointManager, since we
		//need to be certain the client spawns regardless of where the manager is
		_lastActivatedCheckpoint = Checkpoint.FindLastActivatedCheckpoint();
		// With no checkpoint the initial spawn loop and the canvas extension are both skipped, and
		// later spawns retry the lookup themselves.
		if (!_lastActivatedCheckpoint)
		{
			Debug.LogError("Failed to find a checkpoint");
			return;
		}

		//Play required level section animations
		_lastActivatedCheckpoint.CompleteLevelSections();

		//Loop over and spawn all players regardless of if we are local or not. This is
		//done to be sure we don't miss disconnected players who never appeared at lobbies and are supposed to be
		//controlled over the network
		foreach (ZENMERENPlayer player in GameManager.Players)
		{
			// Non-local players pass through too, so each of them still gets the death handler
			// hooked up even though no character is spawned here.
			SpawnCampaignPlayerCharacter(player);
		}

		//Find an instance of the UI Safe Area.
		Transform safeAreaTransform = CanvasManager.GetSafeAreaTransform();

		//Add the canvas extension
		if (safeAreaTransform && _canvasExtension)
		{
			Instantiate(_canvasExtension, safeAreaTransform);
		}
		//Load the default campaign level canvas extension
		else if (safeAreaTransform)
		{
			// The default extension is used only when a safe area exists and no level-specific
			// extension is assigned.
			Instantiate(ZENMERENGlobalSettings.DefaultCampaignCanvasExtension, safeAreaTransform);
		}
	}

	/// <summary> Opens the campaign pause window </summary>
	/// <param name="player"> The input player </param>
	protected override void OpenPauseWindow(Player player)
	{
		// Pausing during a cutscene or while already paused does nothing, and no save is written.
		if (Cutscenes.IsPlaying || Paused)
		{
			return;
		}

		//Open the campaign pause window as a regular window on top
		UIWindow.OpenWindow(GlobalReferences.DefaultPauseWindowPrefab);

		// Make sure progress is saved if player opens pause window.
		SaveData.WriteSaveData();
	}

	/// <summary> Spawns a player character in this campaign </summary>
	/// <param name="player"> The ZENMERENPlayer that needs to be associated with the player character </param>
	protected void SpawnCampaignPlayerCharacter(ZENMERENPlayer player)
	{
		if (!player)
		{
			return;
		}

		//We do not need to spawn character from NPC
		if(!(bool)player.photonView.InstantiationData[1])
		{
			return;
		}

		//Only spawn players owned by this client
		if (player.IsLocal)
		{
			Vector2 spawnPosition = Vector2.zero;

			//Find the spawn location. We give players a small spawn offset to prevent any collision issues with ghosts
			var spawnedPlayerCharacters = GetSortedPlayerCharacters(false);
			bool isPlayerCrouching = false;

			// Joining players appear on the first character in sorted order rather than at the
			// checkpoint, and copy its crouch state so they are not spawned standing in a low gap.
			if (spawnedPlayerCharacters.Count > 0)
			{
				spawnPosition = spawnedPlayerCharacters[0].transform.position;
				isPlayerCrouching = spawnedPlayerCharacters[0].MovementController.IsCrouching;
			}
			else
			{
				//We need to double check if we actually found our checkpoint, since this isn't called at the same time everywhere
				//PlayerCharacters list can never be empty, since the host always spawns the player first
				if (!_lastActivatedCheckpoint)
				{
					_lastActivatedCheckpoint = Checkpoint.FindLastActivatedCheckpoint();
				}

				//Check if we successfully got this checkpoint
				if (!_lastActivatedCheckpoint)
				{
					return;
				}

				spawnPosition = _lastActivatedCheckpoint.transform.position;
			}

			// The offset is a random value in -0.01 to 0.01, for example 37 * 0.0001 = 0.0037, and
			// it is applied equally to x and y, so characters sharing a spawn point never overlap
			// exactly.
			float spawnOffset = 100f;
			float offsetMultiplier = 0.0001f;

			float randomOffset = UnityEngine.Random.Range(-spawnOffset, spawnOffset) * offsetMultiplier;

			spawnPosition += new Vector2(randomOffset, randomOffset);

			var spawnedPlayerCharacter = SpawnPlayerCharacter(spawnPosition, player, PlayerCharacterToSpawn.EntityTeam, true);

			if (spawnedPlayerCharacter != null && isPlayerCrouching)
			{
				HandleCrouching(spawnedPlayerCharacter);
			}
		}

		// Runs for local and remote players alike, so every client sees every death and can decide
		// on its own whether the level must reset.
		player.OnPlayerCharacterDied += CheckIfResetIsNeeded;
	}

	#endregion

	#region Character Spawning

	private void HandleCrouching(CoreEntity spawnedPlayerCharacter)
	{
		// Shrinks the collider straight away so the character fits the crouch space, then the real
		// crouch input is replayed once the character is grounded.
		spawnedPlayerCharacter.MovementController.ReduceColliderSize();

		StartCoroutine(WaitTillGroundedCrouch(spawnedPlayerCharacter));
	}

	#endregion

	#region Player Dying/Respawning

	/// <summary> Called when a player character dies </summary>
	/// <param name="lostPlayer"> The owner of the player character that died </param>
	private void CheckIfResetIsNeeded(ZENMERENPlayer lostPlayer)
	{
		//If there were other players alive, we don't have to do anything
		if (GameManager.Players.Any(player => player && player.PlayerCharacter))
		{
			// Only the dying player's own client shows the respawn prompt and listens for respawn
			// input.
			if (lostPlayer.IsLocal)
			{
				StartCoroutine(WaitTillAllowRespawn(lostPlayer));
			}

			//If none of this client's players are alive anymore, spectate one of the remaining player characters
			if (!GameManager.LocalPlayers.Any(player => player && player.PlayerCharacter))
			{
				// Picks the last character in sorted order; if there is none, null is passed to
				// StartSpectating.
				GameCamera.Instance.StartSpectating(GetSortedPlayerCharacters(false).LastOrDefault());
			}

			LogVerbose("There's still a player character alive");
			return;
		}

		//Clear the information bars of the local players
		LogVerbose("Clearing respawn info");
		foreach (ZENMERENPlayer player in GameManager.LocalPlayers)
		{
			ClearRespawnInfo(player);
		}

		//We need to start the level reset sequence to give players an opportunity to respawn
		LogVerbose("Restarting level");
		// No respawn is possible in this branch, because every character is gone and the respawn
		// prompts have already been cleared.
		StartCoroutine(DelayedResetLevel(TIME_TILL_LEVEL_RESET_AFTER_PLAYER_LOSS));
	}

	/// <summary>
	/// Same check as CheckIfResetIsNeeded but with no respawn prompt, since the leaving player
	/// cannot respawn.
	/// </summary>
	private void CheckIfResetIsNeededAfterLeave(ZENMERENPlayer lostPlayer)
	{
		//If there were other players alive, we don't have to do anything
		if (GameManager.Players.Any(player => player && player.PlayerCharacter))
		{
			LogVerbose("There's still a player character alive");
			return;
		}

		//Clear the information bars of the local players
		LogVerbose("Clearing respawn info");
		foreach (ZENMERENPlayer player in GameManager.LocalPlayers)
		{
			ClearRespawnInfo(player);
		}

		//We need to start the level reset sequence to give players an opportunity to respawn
		LogVerbose("Restarting level");
		StartCoroutine(DelayedResetLevel(TIME_TILL_LEVEL_RESET_AFTER_PLAYER_LOSS));
	}

	/// <summary> Waits before allowing any new respawns, and after that allows respawning of players </summary>
	/// <param name="lostPlayer"> The player that needs to wait before respawning </param>
	private IEnumerator WaitTillAllowRespawn(ZENMERENPlayer lostPlayer)
	{
		//Add a "Please wait for respawn" message
		PlayerInformationBar.ShowPlayerInformationCard(lostPlayer, GlobalReferences.DefaultPlayerCard, this, GlobalReferences.WaitForRespawnMessage.mTerm);

		// Between the two messages the card is cleared and there is a 0.2 s wait, so the card
		// visibly swaps instead of changing text in place.
		PlayerInformationBar.SetPlayerInformationCardType(lostPlayer, true);

		yield return new WaitForSeconds(TimetillAllowRespawn);

		//Clear out the "Please wait for respawn" message, and then after a short while swap it over to a "Press Start to respawn"
		PlayerInformationBar.ClearPlayerInformationCard(lostPlayer, this);

		yield return new WaitForSeconds(RESPAWN_MESSAGE_SWAP_DELAY);

		PlayerInformationBar.ShowPlayerInformationCard(lostPlayer, GlobalReferences.DefaultPlayerCard, this, GlobalReferences.RespawnMessage.mTerm);

		//After waiting for some time, and after players have removed their "Please wait for respawn" message, we can start listening for any respawn inputs
		//Enable respawning for the local player
		lostPlayer.InputComponent.OnPressedInteract += TryRespawn;
	}
	
	/// <summary>
	/// Interact input removes itself through ClearRespawnInfo, so one press gives exactly one
	/// respawn.
	/// </summary>
	private void TryRespawn(ZENMERENPlayer inputPlayer)
	{
		//We got input, so clear the "Press Start to respawn" message
		ClearRespawnInfo(inputPlayer);

		//Owner of this player character wants to respawn
		RespawnPlayerCharacter(inputPlayer);
	}

	/// <summary> Clears out all respawn information for the input player </summary>
	/// <param name="inputPlayer"> The player to clear out the respawn information for </param>
	private void ClearRespawnInfo(ZENMERENPlayer inputPlayer)
	{
		//Stop spectating since we are about to spawn in a new player
		GameCamera.Instance.StopSpectating();

		if (inputPlayer)
		{
			//Clear the information bar
			PlayerInformationBar.ClearPlayerInformationCard(inputPlayer, this);

			//Stop listening for input
			inputPlayer.InputComponent.OnPressedInteract -= TryRespawn;
		}
	}
	
	/// <summary>
	/// Unsubscribes everything this manager added, so a manager left over from a previous scene
	/// gets no more calls from players who persist.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		//Cleanup
		foreach (ZENMERENPlayer player in GameManager.Players)
		{
			if (!player)
			{
				continue;
			}

			player.OnPlayerCharacterDied -= CheckIfResetIsNeeded;

			if (player.IsLocal)
			{
				player.InputComponent.OnPressedInteract -= TryRespawn;
			}
		}

		GameManager.OnPlayerJoined -= SpawnCampaignPlayerCharacter;
		GameManager.OnPlayerLeft -= CheckIfResetIsNeededAfterLeave;
	}

	/// <summary> Respawns the player character of the input local player </summary>
	/// <param name="player"> The local player to respawn </param>
	private void RespawnPlayerCharacter(ZENMERENPlayer player)
	{
		if (!player)
		{
			return;
		}

		if (!player.IsLocal)
		{
			// Remote owners are asked through an RPC to run this method on their own client; the
			// position and team arguments are ignored on the receiving side.
			TargetRPC(nameof(RPCRespawnPlayerCharacter), player, Vector2.zero, player, PlayerCharacterToSpawn.EntityTeam);
			return;
		}

		//Find the spawn location
		Vector2 spawnLocation = Vector2.zero;
		bool isPlayerCrouching = false;

		if (GGWPUNConnectionManager.IsInOfflineMode)
		{
			//The camera should be focusing on the last player character to die
			var lastVisibleEntity = GetLastVisiblePlayerCharacter(false);

			// If no character is visible, the spawn location stays at Vector2.zero.
			if (lastVisibleEntity != null)
			{
				spawnLocation = lastVisibleEntity.transform.position;
				isPlayerCrouching = lastVisibleEntity.MovementController.IsCrouching;
			}
		}
		else
		{
			//In multiplayer or online mode, its possible player dies without camera focusing to him, 
			//so get last dead player active in level as spawn spot
			var lastPlayerCharacter = GetSortedPlayerCharacters(false).LastOrDefault();

			if (lastPlayerCharacter != null)
			{
				spawnLocation = lastPlayerCharacter.transform.position;
				isPlayerCrouching = lastPlayerCharacter.MovementController.IsCrouching;
			}
		}

		float health = 0;

		//Reduce the health of players already alive based on the number of players, and then add all that reduced health to the spawned player's
		foreach (CoreEntity entity in PlayerCharacters)
		{
			if(!entity || !entity.HasHealthComponent)
			{
				continue;
			}
			
			// Each living character gives up a 1/(n+1) share of its current health; for example
			// two characters at 90 and 60 give 30 and 20, so the new character starts at 50.
			float partialHealth = entity.HealthComponent.CurrentHealth/(PlayerCharacters.Count + 1);

			entity.HealthComponent.ChangeHealth(-(partialHealth));

			health += partialHealth;
		}

		//Spawn the player character for this player
		var spawnedPlayerCharacter = SpawnPlayerCharacter(spawnLocation, player, PlayerCharacterToSpawn.EntityTeam, false);

		// The donated health has already been taken away, so when the spawn fails that health is
		// lost.
		if (spawnedPlayerCharacter == null)
		{
			return;
		}

		if(isPlayerCrouching)
		{
			HandleCrouching(spawnedPlayerCharacter);
		}

		//Set the health of the player character
		if (spawnedPlayerCharacter.HasHealthComponent)
		{
			// SetHealth overwrites the spawned health with the donated total, and invulnerability
			// starts only after it is set.
			spawnedPlayerCharacter.HealthComponent.SetHealth(health);

			//Upon respawning, the player characters are invulnerable for a bit
			spawnedPlayerCharacter.HealthComponent.BeInvulnerable(InvulnerableDuration);
		}
	}

	/// <summary> Wait untill entity is grounded and apply crouch normally. </summary>
	private IEnumerator WaitTillGroundedCrouch(CoreEntity spawnedEntity)
	{
		yield return new WaitUntil(() => spawnedEntity.PhysicsComponent.Grounded);

		// Press and release are sent back to back, so the crouch runs through the normal input
		// path once the character has landed.
		spawnedEntity.MovementController.OnCrouchInputDown();
		spawnedEntity.MovementController.OnCrouchInputUp();
	}

	/// <summary>
	/// The parameters must match the TargetRPC call signature even though only owner is used.
	/// </summary>
	[PunRPC]
	protected void RPCRespawnPlayerCharacter(Vector2 position, ZENMERENPlayer owner, EntityTeam team)
	{
		RespawnPlayerCharacter(owner);
	}

	#endregion

	/// <summary> Logs the input message with a prefix </summary>
	protected void LogVerbose(string log)
	{
		Debug.Log("CampaignLevelManager :: " + log);
	}
}

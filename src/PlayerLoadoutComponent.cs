/*
 * Base for loadout UI that finds its owning player from a parent LobbyPlayer or
 * PlayerInformationCard on enable, and calls LinkPlayer only when the owner changes.
 */
using UnityEngine;

public abstract class PlayerLoadoutComponent : MonoBehaviour
{
	public ZENMERENPlayer Owner { get; protected set; }
	protected abstract void LinkPlayer( ZENMERENPlayer player );

	void OnEnable() {
		LobbyPlayer lobbyPlayer = GetComponentInParent<LobbyPlayer>();
		PlayerInformationCard playerInformationCard = GetComponentInParent<PlayerInformationCard>();


		if ( lobbyPlayer ) {
			OnLinkPlayer( lobbyPlayer.Owner );
			// Later owner changes from the lobby player arrive through this event.
			lobbyPlayer.OwnerAssignedEvent += OnLinkPlayer;
		}

		if ( playerInformationCard ) {
			OnLinkPlayer( playerInformationCard.LinkedPlayer );
		}
	}

	private void OnLinkPlayer(ZENMERENPlayer newPlayer) {
		if ( Owner == newPlayer )
			return;

		Owner = newPlayer;
		LinkPlayer( Owner );
	}
}

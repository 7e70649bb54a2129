/*
 * Kick prompt placed under a LobbyPlayer. Start removes this component if the player, its owner or
 * the owner's input is missing. Otherwise it subscribes to master-client, join, leave and
 * controller-claim events, and each of these recomputes whether the GameObject is active. While it
 * is active, Update opens _kickWindow when any Rewired player presses action 45.
 */
using Photon.Pun;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlobalKick : MonoBehaviour
{
    [SerializeField]
    protected UIWindow _kickWindow;

    protected LobbyPlayer _linkedPlayer;

    protected void Start()
    {
        _linkedPlayer = GetComponentInParent<LobbyPlayer>();

        if (!_linkedPlayer || !_linkedPlayer.Owner || !_linkedPlayer.Owner.InputComponent)
        {
            // This removes only the component, not its GameObject.
            Destroy(this);
            return;
        }

        GGWPUNRoomManager.OnMasterClientChanged += MasterChanged;
        GameManager.OnPlayerJoined += OnPlayerJoined;
        GameManager.OnPlayerLeft += OnPlayerLeft;
        _linkedPlayer.Owner.InputComponent.OnClaimedController += ClaimedController;

        UpdateActive();
    }

    private void ClaimedController(Rewired.Player player)
    {
        UpdateActive();
    }

    private void OnPlayerLeft(ZENMERENPlayer spawnedPlayer)
    {
        UpdateActive();
    }

    private void OnPlayerJoined(ZENMERENPlayer spawnedPlayer)
    {
        UpdateActive();
    }
    protected void UpdateActive()
    {
        // Active only with more than one player, when this client is master, the owner is
        // GameManager.Players[0] and the owner is using a gamepad. Handlers keep running while the
        // object is inactive, which is how it becomes active again.
        gameObject.SetActive(GameManager.PlayerCount > 1 && PhotonNetwork.IsMasterClient && _linkedPlayer.Owner == GameManager.Players[0] && _linkedPlayer.Owner.InputComponent.IsUsingGamepad);
    }

    private void MasterChanged(Photon.Realtime.Player newMaster)
    {
        UpdateActive();
    }

    protected void Update()
    {
        if (GameManager.PlayerCount <= 1 || !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Every Rewired player is scanned, not just the owner, and break opens at most one window
        // per frame.
        IList<Player> players = ReInput.players.AllPlayers;
        foreach (Player player in players)
        {
            if (player.GetButtonDown(45))
            {
                UIWindow.OpenWindow<UIWindow>(_kickWindow);
                break;
            }
        }

    }

    protected void OnDestroy()
    {
        GGWPUNRoomManager.OnMasterClientChanged -= MasterChanged;
        GameManager.OnPlayerJoined -= OnPlayerJoined;
        GameManager.OnPlayerLeft -= OnPlayerLeft;
        // Removing handlers that were never added is harmless, so this also holds when Start
        // destroyed the component early.
        if (_linkedPlayer && _linkedPlayer.Owner && _linkedPlayer.Owner.InputComponent)
        {
            _linkedPlayer.Owner.InputComponent.OnClaimedController -= ClaimedController;
        }
    }

}

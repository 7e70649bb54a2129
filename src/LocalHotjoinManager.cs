/*
 * In offline mode, spawns a new local player when a Rewired player who is not already playing
 * presses one of the allowed hot-join actions, then gives that Rewired player's input to the new
 * player. Start attaches the listener to every Rewired player, and OnDestroy detaches it once
 * ReInput is ready.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;
using Photon.Pun;
using System;

public class LocalHotjoinManager : MonoBehaviour
{
    /// <summary>
    /// Rewired action ids that count as a hot-join press; any other button does nothing.
    /// </summary>
    [ActionIdProperty(typeof(RewiredConsts.Action))]
    [SerializeField]
    protected List<int> _allowedHotJoinInput;

    protected void Start()
    {
        foreach (Player player in ReInput.players.Players)
        {
            player.AddInputEventDelegate(ListenToNonPlayerController, UpdateLoopType.Update);
        }
    }

    private void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        foreach (Player player in ReInput.players.Players)
        {
            if (player.controllers.ContainsController(obj.controller))
            {
                player.AddInputEventDelegate(ListenToNonPlayerController, UpdateLoopType.Update);
                break;
            }
        }
    }

    /// <summary>
    /// Spawn local player if button press
    /// </summary>
    public virtual void ListenToNonPlayerController(InputActionEventData data)
    {
        //Making sure we're in offline mode and the button press is correct
        if (PhotonNetwork.OfflineMode && data.GetButtonDown() && _allowedHotJoinInput.Contains(data.actionId) && !data.player.isPlaying)
        {
            //Checking if a player spot is available
            if (Array.Exists(GameManager.Players, player => player == null) && !Cutscenes.IsPlaying)
            {
                // A press is ignored when the mouse was the last active controller, even if a free
                // slot exists.
                if (ReInput.controllers.GetLastActiveController().type == ControllerType.Mouse) return;
                Debug.Log("Hot join triggered");
                // The spawn can return nothing, so the controller is only claimed when a player
                // was created.
                ZENMERENPlayer newPlayer = GameManager.SpawnLocalPlayer(true);
                if (newPlayer)
                {
                    newPlayer.InputComponent.ClaimController(data.player);
                }
            }
        }
    }

    /// <summary>
    /// Adds a local player without claiming any controller for it.
    /// </summary>
    public virtual void AddPlayerWithoutController()
    {
        GameManager.SpawnLocalPlayer(true);
    }

    public virtual void OnDestroy()
    {
        if (ReInput.isReady && ReInput.players != null)
        {
            foreach (Player player in ReInput.players.Players)
            {
                player.RemoveInputEventDelegate(ListenToNonPlayerController, UpdateLoopType.Update);
            }
        }
    }
}

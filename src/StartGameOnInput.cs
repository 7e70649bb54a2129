/*
 * Starts the campaign from any Rewired player's button press. Start adds a listener to every
 * player, and OnDestroy removes them while Rewired is ready. A press counts only from a player who
 * is not yet playing, while a player slot is free, no cutscene runs, no room is joined and the
 * last active controller is not the mouse. It then creates a room and, if that works, loads the
 * first campaign level.
 */
using System;
using System.Collections;
using Rewired;
using Rewired.Data;
using UnityEngine;
using UnityEngine.Events;

public class StartGameOnInput : MonoBehaviour
{
    protected void Start()
    {
        foreach (Player player in ReInput.players.Players)
        {
            player.AddInputEventDelegate(ListenToNonPlayerController);
        }
    }

    protected void OnDestroy()
    {
        // Skips removal when Rewired is no longer ready.
        if (!ReInput.isReady)
            return;
        foreach (Player player in ReInput.players.Players)
        {
            player.RemoveInputEventDelegate(ListenToNonPlayerController);
        }
    }

    private void ReInput_ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
    {
        foreach (Player player in ReInput.players.Players)
        {
            if (player.controllers.ContainsController(obj.controller))
            {
                player.AddInputEventDelegate(ListenToNonPlayerController);
                break;
            }
        }
    }

    public virtual void ListenToNonPlayerController(InputActionEventData data)
    {
        if (data.GetButtonDown())
        {
            if (!data.player.isPlaying)
            {
                if (Array.Exists(GameManager.Players, (player) => player == null) && !Cutscenes.IsPlaying && !GGWPUNRoomManager.InRoom)
                {
                    // Presses while the mouse was the last active controller are ignored.
                    if (ReInput.controllers.GetLastActiveController().type == ControllerType.Mouse)
                        return;
                    
                    StartCoroutine(StartLevel());
                    // Only the pressing player's listener is removed, so their repeated presses
                    // cannot start a second load.
                    data.player.RemoveInputEventDelegate(ListenToNonPlayerController);
                }
            }
        }
    }

    private IEnumerator StartLevel()
    {
        bool success = false;
        // Room creation is awaited as a coroutine, and its callback sets success.
        yield return GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, false, ""), (createSuccess) => success = createSuccess);
        if (success)
        {
            // Clears the last activated checkpoint before the first campaign level loads.
            Checkpoint.ResetLastActivatedCheckpoint();
            GGWPUNLevelLoadManager.LoadLevel(LevelCollection.CampaignLevels[0]);
        }
    }
}

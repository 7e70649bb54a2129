/*
 * Presses the sibling UIButton when any Rewired player presses the chosen action this frame, at
 * most once per frame.
 */
using Rewired;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class SimulateButtonPress : MonoBehaviour
{
    [SerializeField][ActionIdProperty(typeof(RewiredConsts.Action))]
    protected int _actionID;

    private void Update() {
        foreach (var player in ReInput.players.AllPlayers) {
            if (player.GetButtonDown(_actionID)) {
                GetComponent<UIButton>().OnButtonPress();
                return;
            }
        }
    }
}

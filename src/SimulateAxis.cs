/*
 * Presses the sibling UIButton once when any Rewired player pushes the chosen axis past
 * _minimumAxisValue in the configured direction, then waits until the axis is released before
 * pressing again. Hold state lives in a static list shared by every instance, keyed by the action
 * ID signed by direction.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class SimulateAxis : MonoBehaviour
{
    [SerializeField]
    protected bool _positiveDirection = true;
    [SerializeField]
    protected bool _doNotRetriggerUntilReleased = true;
    [SerializeField][ActionIdProperty(typeof(RewiredConsts.Action))]
    protected int _actionID;
    [SerializeField]
    protected float _minimumAxisValue = 0.1f;

    protected static List<int> _heldDirections = new List<int>();

    protected void Update() {
        // E.g. action 5 with the negative direction gives key -5; an axis of -0.6 passes 0.1 and
        // presses once, and later frames return early while it stays held.
        var direction = _actionID * (_positiveDirection ? 1 : -1);
        foreach (var player in ReInput.players.AllPlayers) {
            var axis = player.GetAxis(_actionID);
            if (Mathf.Abs(axis) > _minimumAxisValue) {
                if (axis > 0 == _positiveDirection) {
                    if (_heldDirections.Contains(direction)) { return; }
                    _heldDirections.Add(direction);
                    GetComponent<UIButton>().OnButtonPress();
                    return;
                }
            }
        }
        // Reached only when no player pushes the axis this way, which clears the key so the next
        // push presses again.
        if (_heldDirections.Contains(direction)) { _heldDirections.Remove(direction); }
    }
}

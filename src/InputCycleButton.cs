/*
 * Button that lets a local lobby player claim the next available controller. Awake finds the
 * LobbyPlayer above it and takes its owner now, or later through OwnerAssignedEvent. A non-local
 * owner deactivates the GameObject. Each frame, the graphics and the Button's interactable state
 * follow whether a free controller exists, and pressing _actionID on the owner's Rewired player
 * then triggers the claim.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class InputCycleButton : UIButton
{
    private ZENMERENPlayer _linkedPlayer;
    [SerializeField]
    [ActionIdPropertyAttribute(typeof(RewiredConsts.Action))]
    protected int _actionID;

    protected override void Awake()
    {
        base.Awake();
        LobbyPlayer lobbyPlayer;
        // This is an assignment inside the condition, not a comparison.
        if (lobbyPlayer = GetComponentInParent<LobbyPlayer>())
        {
            if (lobbyPlayer.Owner)
            {
                AssignOwner(lobbyPlayer.Owner);
            }
            lobbyPlayer.OwnerAssignedEvent += AssignOwner;
        }
    }

    public void AssignOwner(ZENMERENPlayer owner)
    {
        _linkedPlayer = owner;
        if (!_linkedPlayer.IsLocal)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    protected void Update()
    {
        bool show = _linkedPlayer && _linkedPlayer.IsLocal && ControllerManager.FindFirstAvailableController() != null;
        // The press is checked before the visuals update, using the same show value.
        if (show && _linkedPlayer.InputComponent.RewiredPlayerController.GetButtonDown(_actionID))
        {
            OnButtonPress();
        }
        // Shown only when a free controller exists to claim; the object stays active so Update
        // keeps checking and shows it again when one becomes free.
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            graphic.enabled = show;
        }
        GetComponent<Button>().interactable = show;
    }

    public override void OnButtonPress()
    {
        if (!_linkedPlayer)
        {
            return;
        }
        _linkedPlayer.InputComponent.ClaimNextController();
    }
}

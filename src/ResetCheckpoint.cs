using UnityEngine;

/// <summary>
/// This resets the last checkponit of the levelmanager stored in the Checkpoint static class.
/// </summary>
public class ResetCheckpoint : UIButton
{
    private SelectConfirmButton _selectConfirmButton;

    /// <summary>
    /// When a SelectConfirmButton is present, resetting moves from the plain click to its confirm
    /// event.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _selectConfirmButton = GetComponent<SelectConfirmButton>();
        if (_selectConfirmButton)
        {
            _button.onClick.RemoveListener(OnButtonPress);
            _selectConfirmButton.OnConfirm += OnButtonPress;
        }
    }

    /// <summary>
    /// Resets the last checkponit of the levelmanager stored in the Checkpoint static class.
    /// </summary>
    public override void OnButtonPress()
    {
        Checkpoint.ResetLastActivatedCheckpoint();
    }

    /// <summary>
    /// The base cleanup is skipped when the confirm handler was used, since the click listener was
    /// already removed in Awake.
    /// </summary>
    protected override void OnDestroy()
    {
        if (_selectConfirmButton)
        {
            _selectConfirmButton.OnConfirm -= OnButtonPress;
            return;
        }
        base.OnDestroy();
    }
}

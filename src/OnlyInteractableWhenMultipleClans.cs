/*
 * Each frame, enables the button only when more than one clan exists, and can also unready the
 * first local player while it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OnlyInteractableWhenMultipleClans : MonoBehaviour
{
    [SerializeField]
    protected bool _unreadyWhenClanSwitched;

    protected Button _button;

    protected void Awake()
    {
        _button = GetComponent<Button>();
    }

    protected void Update()
    {
        _button.interactable = GameManager.GetClanCount() > 1;

        if (_unreadyWhenClanSwitched && !_button.interactable && GameManager.FirstLocalPlayer && GameManager.FirstLocalPlayer.Ready)
            GameManager.FirstLocalPlayer.SetReady(false);
    }
}

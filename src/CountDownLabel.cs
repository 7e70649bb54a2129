/*
 * Shows the countdown of the LobbyManager above it. Start subscribes to the countdown event and
 * applies the current value at once.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class CountDownLabel : MonoBehaviour
{
    protected TMP_Text _text;

    private void Start()
    {
        _text = GetComponent<TMP_Text>();
        LobbyManager manager = GetComponentInParent<LobbyManager>();
        if (manager)
        {
            manager.OnCountDown += OnCountDown;
            OnCountDown(manager.CountDown);
        }
    }

    private void OnCountDown(int CountdownRemaining)
    {
        // A negative value hides the label: -1 hides it, while 0 still shows "0".
        _text.enabled = CountdownRemaining >= 0;
        _text.text = CountdownRemaining.ToString();
    }
}

/*
 * Counts down the match time on a TextMeshPro label as minutes:seconds and removes itself when the
 * match ends, or at once when time is unlimited.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VersusTimer : MonoBehaviour
{
    protected TextMeshProUGUI _timerText;

    protected float           _time;

    private void Start()
    {
        if (VersusSettingsLibrary.GetCurrentSettings().AmountOfTime == Versus_Time.Unlimited)
        {
            Destroy(gameObject);
            return;
        }

        VersusManagerExtension.OnGameEnded += GameEnded;


        _timerText = GetComponent<TextMeshProUGUI>();
        // The enum's integer value is taken as seconds.
        _time = (int)VersusSettingsLibrary.GetCurrentSettings().AmountOfTime;
    }

    private void Update()
    {
        _time -= Time.deltaTime;

        if(_time < 0)
        {
            return;
        }

        // Example: 125.7 seconds truncates to 125 and shows 2:05; once below zero the text keeps
        // its last value.
        int minutes = (int)_time / 60;
        int seconds = (int)_time % 60;
        
        _timerText.text = string.Format("{0}:{1}", minutes, string.Format("{0:00}", seconds));
    }

    private void OnDestroy()
    {
        VersusManagerExtension.OnGameEnded -= GameEnded;
    }

    private void GameEnded(CharacterClanId _discard)
    {
        Destroy(gameObject);
    }
}

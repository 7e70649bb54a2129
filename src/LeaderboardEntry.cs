/*
 * Fills one leaderboard row's name, rank and score text from an entry and picks the row background
 * by whether the rank is odd or even.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{
    [SerializeField] private TMP_Text _nameField;
    [SerializeField] private TMP_Text _positionField;
    [SerializeField] private TMP_Text _scoreField;
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private Sprite _backgroundImageOdd;
    [SerializeField] private Sprite _backgroundImageEven;

    public void Initialize(SteamLeaderboardEntry data, bool timeScore = false)
    {
        SetName(data.Username);
        SetScore(data.Score, timeScore);
        SetPosition(data.Position);
    }

    private void SetName(string username)
    {
        _nameField.text = username;
    }

    /// <summary>
    /// With timeScore, the integer score is read as seconds and shown as hours, minutes, seconds
    /// and milliseconds; for example, 125 gives 00:02:05:000. Whole days are not shown, so 90000
    /// gives 01:00:00:000.
    /// </summary>
    private void SetScore(int score, bool timeScore)
    {
        string result = score.ToString();
        if (timeScore)
        {
            var tmpTime = TimeSpan.FromSeconds(score);
            result = tmpTime.ToString(@"hh\:mm\:ss\:fff");
        }
        
        _scoreField.text = result;
    }

    private void SetPosition(int position)
    {
        _positionField.text = position.ToString();
        if (_backgroundImage != null)
        {
            // Even ranks such as 2 get the even sprite and odd ranks the odd one; with no
            // background image, only the text changes.
            if (position % 2 == 0)
            {
                _backgroundImage.sprite = _backgroundImageEven;
            }
            else
            {
                _backgroundImage.sprite = _backgroundImageOdd;
            }
        }
    }
}

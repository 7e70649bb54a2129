/*
 * Holds the text and background of a single information card. Both message setters pass a
 * localization term to the Localize target and do nothing when no target is assigned. The card
 * type switches the background image on or off and picks the matching text colour for both title
 * and body.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoCardMessage : MonoBehaviour
{
    [SerializeField] private Color _defaultTextColour = Color.black;
    [SerializeField] private Color _noBackgroundTextColour = Color.white;
    [SerializeField] private Localize _messageLocTarget;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _body;
    [SerializeField] private Image _background;

    public void SetMessage(LocalizedString message)
    {
        if (_messageLocTarget)
        {
            // Only the term name of the localized string is used.
            _messageLocTarget.SetTerm(message.mTerm);
        }
    }

    public void SetMessage(string message)
    {
        if (_messageLocTarget)
        {
            _messageLocTarget.SetTerm(message);
        }
    }

    public void SetCardType(bool noBackground)
    {
        _background.enabled = !noBackground;

        // Title and body always share one colour: the no-background colour when the background is
        // hidden, and the default colour otherwise.
        _title.color =_body.color = noBackground ? _noBackgroundTextColour : _defaultTextColour;
    }
}

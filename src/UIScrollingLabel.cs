using TMPro;

/// <summary>
/// A scrolling item that shows a line of text.
/// </summary>
public class UIScrollingLabel : UIScrollingItem
{
    public TMP_Text Label;

    public void SetText(string text)
    {
        Label.text = text;
    }
}

/*
 * Shows ProfileManager.Currency as zero-padded text and rereads it whenever currency is added or
 * removed. It unsubscribes on destroy.
 */
using TMPro;
using UnityEngine;
using static ProfileManager;

[RequireComponent(typeof(TMP_Text))]
public class CurrencyLabel : MonoBehaviour
{
    private TMP_Text label;

    private void Awake()
    {
        label = GetComponent<TMP_Text>();
        // "{0:0000}" pads to at least four digits, so 42 shows "0042" and 12345 stays "12345".
        label.text = string.Format("{0:0000}", ProfileManager.Currency);

        ProfileManager.OnCurrencyAdded += UpdateLabel;
        ProfileManager.OnCurrencyRemoved += UpdateLabel;

    }

    /// <summary>
    /// The amount is ignored because the label reads the new total.
    /// </summary>
    private void UpdateLabel(int amount)
    {
        label.text = string.Format("{0:0000}", ProfileManager.Currency);
    }

    private void OnDestroy()
    {
        ProfileManager.OnCurrencyAdded -= UpdateLabel;
        ProfileManager.OnCurrencyRemoved -= UpdateLabel;
    }
}

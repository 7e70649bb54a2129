using TMPro;
using UnityEngine;
using static ProfileManager;

[RequireComponent(typeof(TMP_Text))]
public class CurrencyLabel : MonoBehaviour
{
    private void Awake()
    {
        TMP_Text label = GetComponent<TMP_Text>();
        // Pads to at least four digits: 42 shows as "0042", 12345 stays "12345".
        label.text = string.Format("{0:0000}", ProfileManager.Currency);

        // Both handlers reread the total rather than using the amount, so the label always matches
        // ProfileManager.Currency.
        ProfileManager.OnCurrencyAdded += (int amount) =>
        {
            label.text = string.Format("{0:0000}", ProfileManager.Currency);
        };
        ProfileManager.OnCurrencyRemoved += (int amount) =>
        {
            label.text = string.Format("{0:0000}", ProfileManager.Currency);
        };

    }
}

/*
 * On Start it caches the Localize component on the same object and calls PlatformBasedTermSwap. A
 * TMP_Text component is required on that object.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class PlatformDependentLocalizationTerm : MonoBehaviour
{
    protected Localize _text;

    public LocalizedString _playstationReplacement;


    protected void Start()
    {
        _text = GetComponent<Localize>();

        PlatformBasedTermSwap();
    }

    public void PlatformBasedTermSwap()
    {
    }

}

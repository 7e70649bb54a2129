/*
 * Drives a SlowFillingSlicedImage from EncounterManager.EncounterProgress. Awake snaps the fill
 * with ForceFillAmount, and later progress events set FillAmount instead.
 */
using UnityEngine;

[RequireComponent(typeof(SlowFillingSlicedImage))]
public class EncounterProgressBar : MonoBehaviour
{
    public bool _invert = false;
    private void Awake()
    {
        EncounterManager.OnChangeProgress += OnProgressChanged;

        GetComponent<SlowFillingSlicedImage>().ForceFillAmount(DetermineFillAmount());
    }

    private void OnProgressChanged()
    {
        GetComponent<SlowFillingSlicedImage>().FillAmount = DetermineFillAmount();
    }

    private float DetermineFillAmount()
    {
        if(_invert)
        {
            // Inverted mode shows the remaining part: progress 0.25 fills 0.75.
            return 1f - EncounterManager.EncounterProgress;
        } else
        {
            return EncounterManager.EncounterProgress;
        }
    }

    private void OnDestroy()
    {
        EncounterManager.OnChangeProgress -= OnProgressChanged;
    }
}

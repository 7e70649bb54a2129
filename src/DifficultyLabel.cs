/*
 * Keeps the Localize term in step with GameSettings.SelectedDifficulty by looking up each
 * difficulty's term in DifficultyTerms. It subscribes in Awake, applies the current difficulty at
 * once, and unsubscribes on destroy.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class DifficultyLabel : MonoBehaviour
{
    [SerializeField]
    protected DifficultyLocalizedStringDictionary DifficultyTerms = new DifficultyLocalizedStringDictionary();

    private void Awake()
    {
        GameSettings.OnChangedDifficulty += OnChangedDifficulty;
        OnChangedDifficulty();
    }

    private void OnChangedDifficulty()
    {
        GetComponent<Localize>().SetTerm(DifficultyTerms[GameSettings.SelectedDifficulty].mTerm);
    }

    private void OnDestroy()
    {
        GameSettings.OnChangedDifficulty -= OnChangedDifficulty;
    }
}

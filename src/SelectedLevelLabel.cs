/*
 * Keeps this Localize term on the name of GameSettings.SelectedLevel, applied in Awake and on each
 * change event until destroyed. A null selection keeps the previous term.
 */
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(Localize))]
public class SelectedLevelLabel : MonoBehaviour
{
    private Localize _localize;
    private void Awake() {
        _localize = GetComponent<Localize>();
        OnSelectedLevelChanged();
        GameSettings.OnChangedSelectedLevel += OnSelectedLevelChanged;
    }

    private void OnSelectedLevelChanged() {
        if (GameSettings.SelectedLevel != null) {
            _localize.SetTerm(GameSettings.SelectedLevel.LevelName.mTerm);
        }
    }
    
    private void OnDestroy() {
        GameSettings.OnChangedSelectedLevel -= OnSelectedLevelChanged;
    }
}

/*
 * Level-select button that resolves its scene reference in Awake to a LevelDescription and
 * LevelType. It is hidden for invalid scenes, made non-interactable for unknown levels, and hooks
 * OnSelected and OnConfirm only for unlocked levels. Selecting fills the level name, description
 * and pickup widgets, then raises OnSelectedButton. Confirming stores the level in the
 * GameSettings slot for its type and opens a LobbyWindow.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SelectConfirmButton))]
public class SelectLevelAndOpenLobbyButton : MonoBehaviour
{
    
    public delegate void OnSelectedEvent(SelectLevelAndOpenLobbyButton selectedLevel);

    /// <summary>
    /// Raised with this button at the end of OnSelected, after the widgets are filled.
    /// </summary>
    public OnSelectedEvent OnSelectedButton;
    
    [SerializeField]
    private LobbyWindow _lobbyWindowPrefab;
    [SerializeField]
    private SceneReference _sceneToLoad;

    [SerializeField, Header("Level label")]
    private Localize _levelNameLabel;
    [SerializeField]
    private Localize _levelDescriptionLabel;

    [SerializeField, Header("Pickup label")]
    private TextMeshProUGUI _pickupTextLabel;
    [SerializeField]
    private Image _pickupImage;
    

    private LevelDescription _linkedLevelDescription;
    private LevelType _levelType;

    private void Awake() {
        // An invalid scene hides the whole object and skips all setup below.
        if (!_sceneToLoad.IsValid) {
            gameObject.SetActive(false);
            return;
        }
        
        var unlocked = false;
        var selectConfirmButton = GetComponent<SelectConfirmButton>();

        _linkedLevelDescription = LevelCollection.GetLevelFromSceneReference(_sceneToLoad, out _levelType);

        // Campaign levels follow the profile's unlock state, Versus levels count as unlocked
        // without touching interactable, and any other type stays locked.
        switch (_levelType) {
            case LevelType.Campaign:
                unlocked = ProfileManager.IsLevelUnlocked(_linkedLevelDescription);
                selectConfirmButton.interactable = unlocked;
                break;
            case LevelType.Versus:
                unlocked = true;
                break;
        }

        // A missing description leaves the button non-interactable and returns before the handlers
        // are hooked.
        if (_linkedLevelDescription == null) {
            selectConfirmButton.interactable = false;
            return;
        }
        
        if (unlocked) {
            selectConfirmButton.OnConfirm += OnConfirm;
            selectConfirmButton.OnSelected += OnSelected;
        }
    }

    private void OnSelected(SelectConfirmButton button) {
        // Each widget below is optional and is skipped when unassigned.
        if (_linkedLevelDescription == null) { return; }
        
        if (_levelNameLabel) { _levelNameLabel.SetTerm(_linkedLevelDescription.LevelName.mTerm); }
        if (_levelDescriptionLabel) { _levelDescriptionLabel.SetTerm(_linkedLevelDescription.LevelDesc.mTerm); }
        
        if (_pickupTextLabel) {
            string pickupText = "";
            // The collected count is clamped to the total, so 7 collected of 5 reads "5/5"; a
            // level with no pickups shows empty text and hides the image.
            if (_linkedLevelDescription.TotalPickupCount > 0) {
                pickupText = Mathf.Min(ProfileManager.CollectedTeethCount(_linkedLevelDescription), _linkedLevelDescription.TotalPickupCount) + "/" +
                             _linkedLevelDescription.TotalPickupCount;
                
            }
            _pickupTextLabel.text = pickupText;
        }

        if (_pickupImage) {
            _pickupImage.enabled = _linkedLevelDescription.TotalPickupCount > 0;
        }
        
        OnSelectedButton?.Invoke(this);
    }

    public void OnConfirm() {
        // Any other type sets no level here but still opens the lobby.
        switch (_levelType) {
            case LevelType.Campaign:
                GameSettings.SelectedCampaignLevel = _linkedLevelDescription;
                break;
            case LevelType.Versus:
                GameSettings.SelectedVersusLevel = _linkedLevelDescription;
                break;
        }
        UIWindow.OpenWindow<LobbyWindow>(_lobbyWindowPrefab, null);
    }
}

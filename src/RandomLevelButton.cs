/*
 * Lobby button that picks a random scene from its list and opens the lobby window with that level
 * preselected. Awake wires it to SelectConfirmButton. Selecting it shows a fixed name and
 * description. Confirming picks a scene, finds its LevelDescription by scene asset GUID and stores
 * it as the selected campaign or versus level. Clicks and pointer hovers play FMOD one-shot
 * events.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using FMODUnity;
using FMOD.Studio;
using I2.Loc;

/// <summary>
/// Is em part of the lobby level selecter used for selecting a random level in the lobby.
/// </summary>
[RequireComponent(typeof(SelectConfirmButton))]
public class RandomLevelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private List<SceneReference> _levelSelection = new List<SceneReference>();

    [Header("Sound")]
    [Header("OnClick")]
    public AudioSettings SFXSettingsOnClick = new AudioSettings();

    public EventReference SFXReferenceOnClick;

    [Header("OnHover")]
    public AudioSettings SFXSettingsOnHover = new AudioSettings();

    public EventReference SFXReferenceOnHover;

    [Header("name label")]
    [SerializeField]
    private Localize _nameLabel;
    [SerializeField]
    private LocalizedString _localizedName;
    [SerializeField]
    private Localize _descriptionLabel;
    [SerializeField]
    private LocalizedString _localizedDescription;

    [Header("Random logic")]
    [SerializeField]
    private LobbyWindow _lobbyWindowPrefab;

    /// <summary>
    /// Overwritten on every confirm that reaches the lookup, and set to null when no level matches.
    /// </summary>
    private LevelDescription _linkedLevelDescription;
    private void Awake()
    {
        SelectConfirmButton selectConfirmButton = GetComponent<SelectConfirmButton>();
        selectConfirmButton.OnConfirm += OnConfirm;
        selectConfirmButton.OnSelected += OnSelected;
        // The click sound is hooked through onClick, and OnDestroy removes it again.
        selectConfirmButton.onClick.AddListener(PlaySFXOnClick);
    }

    private void OnSelected(SelectConfirmButton button)
    {
        if (_nameLabel)
        {
            _nameLabel.SetTerm(_localizedName.mTerm);
        }
        if (_descriptionLabel)
        {
            _descriptionLabel.SetTerm(_localizedDescription.mTerm);
        }
    }

    private void OnConfirm()
    {
        SceneReference levelToLoad = GetRandomScene();
        // A null pick means the list is empty. Both a null pick and an invalid reference end the
        // confirm without opening anything.
        if (levelToLoad == null || !levelToLoad.IsValid)
        {
            return;
        }
        _linkedLevelDescription = GetLinkedLevelDescription(levelToLoad.SceneAssetReference.AssetGUID);
        if (_linkedLevelDescription == null)
        {
            return;
        }

        // The selection is written for whichever collection holds the GUID, so a scene in both
        // collections sets both.
        if (LevelCollection.CampaignLevels.Any(map => map.Scene.SceneAssetReference.AssetGUID == levelToLoad.SceneAssetReference.AssetGUID))
        {
            GameSettings.SelectedCampaignLevel = _linkedLevelDescription;
        }
        if (LevelCollection.VersusLevels.Any(map => map.Scene.SceneAssetReference.AssetGUID == levelToLoad.SceneAssetReference.AssetGUID))
        {
            GameSettings.SelectedVersusLevel = _linkedLevelDescription;
        }

        // Only reached when a level description was found.
        UIWindow.OpenWindow<LobbyWindow>(_lobbyWindowPrefab);
    }

    private void PlaySFX(EventReference SFXReference)
    {
        // An unassigned event reference is skipped silently.
        if (SFXReference.IsNull)
        {
            return;
        }

        EventDescription description;
        // The event is looked up by GUID first, so an event missing from the loaded banks is
        // skipped instead of instantiated.
        RuntimeManager.StudioSystem.getEventByID(SFXReference.Guid, out description);
        if (!description.isValid())
        {
            return;
        }

        var instance = RuntimeManager.CreateInstance(SFXReference);
        if (instance.isValid())
        {
            instance.start();
            // Releasing right after start lets FMOD free the instance once the sound finishes,
            // which makes it fire-and-forget.
            instance.release();
        }
    }

    public void PlaySFXOnHover()
    {
        PlaySFX(SFXReferenceOnHover);
    }

    public void PlaySFXOnClick()
    {
        PlaySFX(SFXReferenceOnClick);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        PlaySFXOnHover();
    }

    /// <summary>
    /// Empty; present to satisfy IPointerExitHandler and to be overridden.
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {

    }

    private SceneReference GetRandomScene()
    {
        if (_levelSelection.Count == 0)
        {
            return null;
        }
        // The integer Range excludes the upper bound, so with 3 entries the index is 0, 1 or 2.
        int selectedIndex = UnityEngine.Random.Range(0, _levelSelection.Count);

        return _levelSelection[selectedIndex];
    }

    private LevelDescription GetLinkedLevelDescription(string levelGUID)
    {
        // Campaign levels are searched first, so a GUID present in both collections resolves to
        // the campaign description.
        LevelDescription linkedDescription = LevelCollection.CampaignLevels.FirstOrDefault(map => map.Scene.SceneAssetReference.AssetGUID == levelGUID);
        if (linkedDescription == null)
        {
            linkedDescription = LevelCollection.VersusLevels.FirstOrDefault(map => map.Scene.SceneAssetReference.AssetGUID == levelGUID);
        }
        return linkedDescription;
    }

    protected virtual void OnDestroy()
    {
        SelectConfirmButton selectConfirmButton = GetComponent<SelectConfirmButton>();
        if (selectConfirmButton  != null)
        {
            selectConfirmButton.onClick.RemoveListener(PlaySFXOnClick);
        }
    }
}

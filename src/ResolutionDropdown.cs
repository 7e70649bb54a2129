/*
 * Lists the screen's distinct resolutions in a dropdown and holds a pending choice that reaches
 * Options only on apply, with a confirmed copy for revert. Start fills the list, loads the saved
 * resolution, selects it and subscribes to the Options apply, revert, default and confirm events;
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent( typeof(TMP_Dropdown) )]
public class ResolutionDropdown : MonoBehaviour, ISettingsControl
{
	protected Resolution[] _allScreenResolutionOptions;
	protected TMP_Dropdown _dropdown;

	protected List<Resolution> _resolutionOptions = new List<Resolution>();

	protected Vector2Int _currentResolution = Vector2Int.zero;
	protected Vector2Int _revertableResolution = Vector2Int.zero;

	// Start is called before the first frame update
	protected void Start() {
		_dropdown = GetComponent<TMP_Dropdown>();

		// The list must be filled first, or SelectCurrentResolution finds no index to select.
		FillEnum();

		//Need to call this here to ensure the values are loaded
		Options.LoadResolutionSetting();

		_currentResolution = new Vector2Int( Options.SelectedResolutionWidth, Options.SelectedResolutionHeight );
		_revertableResolution = new Vector2Int( Options.SelectedResolutionWidth, Options.SelectedResolutionHeight );

		// If the index changes, the listener added in FillEnum runs ChangedValue, which stores the
		// same size again.
		SelectCurrentResolution();

		Options.OnApply += ApplyValue;
		Options.OnRevert += RevertValue;
		Options.OnRestoreDefault += ResetValue;
		Options.OnAppliedConfirmed += OnAppliedConfirmed;
	}

	protected void ChangedValue(int value) {
		// The index maps into the deduplicated list, whose order matches the options built in
		// FillEnum.
		_currentResolution = new Vector2Int( _resolutionOptions[value].width, _resolutionOptions[value].height );
	}

	public void ApplyValue() {
		Options.SelectedResolutionWidth = _currentResolution.x;
		Options.SelectedResolutionHeight = _currentResolution.y;
	}

	public void RevertValue() {
		_currentResolution = _revertableResolution;

		SelectCurrentResolution();
	}

	public void ResetValue() {
		_currentResolution = new Vector2Int( Options.DEFAULT_SelectedResolutionWidth, Options.DEFAULT_SelectedResolutionHeight );

		SelectCurrentResolution();
	}

	// FindIndex gives -1 when the size is not among the screen's resolutions; the selection then
	// stays as it is.
	private void SelectCurrentResolution() {
		int index = _resolutionOptions.FindIndex( ( Resolution res ) => {
			return res.width == _currentResolution.x && res.height == _currentResolution.y;
		} );
		if ( index >= 0 ) {
			_dropdown.value = index;
		}
	}

	public void OnAppliedConfirmed() {
		_revertableResolution = _currentResolution;
	}

	protected void FillEnum() {
		_allScreenResolutionOptions = Screen.resolutions;
		_dropdown.onValueChanged.AddListener( ChangedValue );
		_dropdown.ClearOptions();

		foreach ( var res in _allScreenResolutionOptions ) {
			// Screen.resolutions can list one size several times, such as at different refresh
			// rates; only the first entry for each width and height is kept, so 1920x1080 at 60
			// and 144 Hz give one option.
			if ( _resolutionOptions.Any( resolution => resolution.width == res.width && resolution.height == res.height ) ) {
				continue;
			}
			_resolutionOptions.Add( res );
		}

		for ( int i = 0; i < _resolutionOptions.Count; i++ ) {
			// Labels read like "1920 x 1080".
			_dropdown.options.Add( new TMP_Dropdown.OptionData( _resolutionOptions[i].width + " x " + _resolutionOptions[i].height ) );
		}
	}

	protected void OnDestroy() {
		Options.OnApply -= ApplyValue;
		Options.OnRevert -= RevertValue;
		Options.OnRestoreDefault -= ResetValue;
		Options.OnAppliedConfirmed -= OnAppliedConfirmed;
	}
}

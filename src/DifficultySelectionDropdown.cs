/*
 * Dropdown over Difficulty values that shows and writes GameSettings.SelectedDifficulty directly,
 * with no apply or revert step.
 */
using UnityEngine;

public class DifficultySelectionDropdown : EnumDropDown<Difficulty> {

	protected override void Awake() {
		base.Awake();
		SetDropDownValue( GameSettings.SelectedDifficulty );
	}

	protected override Difficulty GetInitialValue() {
		return GameSettings.SelectedDifficulty;
	}

	protected override void OnSelectedEnum( Difficulty selectedValue ) {
		GameSettings.SelectedDifficulty = selectedValue;
	}

}

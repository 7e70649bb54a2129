/*
 * Opens the info panel of the owner's character class on a click, placing it under
 * InfoPanelTargetTransform.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof(Button) )]
public class OpenClassInfoPanelButton : PlayerLoadoutComponent
{
	public Transform InfoPanelTargetTransform;

	protected Button _button;

	protected GameObject _currentOpenTooltip;

	protected virtual void OnDestroy() {
		_button.onClick.RemoveListener(OnButtonPress);
	}

	protected void OnButtonPress() {
		// The prefab comes from the class table entry for the owner's loadout class; each click
		// spawns a new panel.
		ClassInfoTooltipParent newTooltip = Instantiate( GlobalReferences.CharacterClasses[Owner.Loadout.CharacterClass].ClassInfoPrefab,
			InfoPanelTargetTransform );
		_currentOpenTooltip = newTooltip.gameObject;
	}

	/// <summary>
	/// The click listener is added only once a player is linked.
	/// </summary>
	protected override void LinkPlayer(ZENMERENPlayer player) {
		_button = GetComponent<Button>();
		_button.onClick.AddListener( OnButtonPress );
	}
}

/*
 * Confirms whichever level lobby button under the given parent reported a selection last.
 */
using UnityEngine;

public class OpenCurrentSelectedLevelLobbyButton : UIButton
{
[SerializeField]
private Transform _selectedLevelLobbyButtonsParent;

private SelectLevelAndOpenLobbyButton _selectedLevelLobbyButton;

private void Start() {
SelectLevelAndOpenLobbyButton[] levelButtons =
_selectedLevelLobbyButtonsParent.GetComponentsInChildren<SelectLevelAndOpenLobbyButton>();

// Only buttons present under the parent at Start are subscribed; ones added later are not tracked.
foreach ( var button in levelButtons ) {
button.OnSelectedButton += OnSelectedLevelLobbyButton;
}
}

private void OnSelectedLevelLobbyButton( SelectLevelAndOpenLobbyButton currentSelectedButton ) {
// A null selection is ignored, so the previous choice stays.
if ( currentSelectedButton )
_selectedLevelLobbyButton = currentSelectedButton;
}

public override void OnButtonPress() {
// Does nothing until some level button has reported a selection.
_selectedLevelLobbyButton?.OnConfirm();
}
}

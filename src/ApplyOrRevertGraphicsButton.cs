using UnityEngine;

public class ApplyOrRevertGraphicsButton : UIButton {
	[SerializeField]
	protected MessageBoxDescriptionTwoOptions _messageBoxDescription;

	/// <summary>
	/// Make the graphics changes and ask for confirmation; if not confirmed then revert
	/// otherwise accept.
	/// </summary>
	public override void OnButtonPress() {
		// Video options take effect first so the player sees them before answering the prompt.
		Options.ApplyVideoOptions();

		// Closing the box reverts, as declining does.
		UnityEngine.Events.UnityAction revert = () => {
				Options.RevertSettings();
				Options.ApplyVideoOptions();
			};
		MessageBox.Create( _messageBoxDescription, () => {
				Options.AppliedConfirmed();
			}, revert, revert );
	}
}

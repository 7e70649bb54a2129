/*
 * Shows a confirmation box whose first callback restores default options; the other callbacks are
 * null.
 */
using UnityEngine.Events;

public class SetToDefaultOptionsButton : UIButton
{
	public MessageBoxDescriptionTwoOptions MessageBoxDescription;

	public override void OnButtonPress() {
		MessageBox.Create( MessageBoxDescription, () => {
			Options.RestoreDefault();
		}, null, null );
	}
}

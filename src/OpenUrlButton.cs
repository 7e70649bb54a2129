/*
 * Each press passes the url field to Application.OpenURL to open it.
 */
using UnityEngine;

public class OpenUrlButton : UIButton
{
	public string url = "";
	public bool SteamURL = false;

	public override void OnButtonPress() {
		Application.OpenURL( url );
	}
}

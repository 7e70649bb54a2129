/*
 * On press, calls Back on the nearest enclosing UIWindow, or logs a warning if there is none.
 */
using UnityEngine;

public class BackButton : UIButton
{
	public override void OnButtonPress()
	{
		UIWindow parent = GetComponentInParent<UIWindow>();
		if (parent)
		parent.Back();
		else
			Debug.LogWarning("No UIWindow found in parent");
	}
}

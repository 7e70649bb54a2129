/*
 * Button that closes the nearest UIWindow among its parents, or logs a warning if there is none.
 */
using UnityEngine;

public class CloseWindowButton : UIButton
{
    public override void OnButtonPress()
    {
        UIWindow window = GetComponentInParent<UIWindow>();
        if (window)
        {
            window.Close();
        }
        else
        {
            Debug.LogWarning("No UIWindow found in parent");
        }
    }
}

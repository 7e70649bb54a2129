/*
 * Asks the Xbox GDK helper to unlock achievement "1" and shows a progress message in output.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockAchievementSampleLogic : MonoBehaviour {

    public Text output;

	// Unlock achievement
	public void UnlockAchievement()
	{
        Microsoft.Xbox.Gdk.Helpers.UnlockAchievement("1");
        output.text = "Unlocking achievement...";
    }
}

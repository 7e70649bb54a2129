using UnityEngine;

/// <summary>
/// This is the reset progress button in the options window that resets all the savedata.
/// </summary>
public class ResetProgressButton : UIButton
{
    public override void OnButtonPress()
    {
        // Save data is deleted before the profile is cleared; per the log, the effect appears
        // after a restart.
        SaveData.DeleteAll();
        ProfileManager.ClearProfileProgress();
        Debug.Log("~~ Clearing progress finished, restart to see effect! ~~");
    }
}

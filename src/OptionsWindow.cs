/*
 * Closing the options window applies and saves all options, then writes the save data.
 */
using UnityEngine;

public class OptionsWindow : UIWindow
{
    public override void Close()
    {
        base.Close();
        
        Options.ApplyOptions();
        Options.SaveAllOptions();
        SaveData.WriteSaveData();
    }
}

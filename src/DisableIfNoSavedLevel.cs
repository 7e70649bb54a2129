/*
 * Shows or hides the object once in Start, from the saved FirstTime flag XORed with invert.
 */
using UnityEngine;

public class DisableIfNoSavedLevel : MonoBehaviour
{
    public bool invert;

    protected void Start()
    {
        bool firstTime = !SaveData.GetBool(SaveDataDefines.FirstTime, true);
        // If the flag is missing or true, active equals invert. If it is false, active equals
        // !invert.
        this.gameObject.SetActive(invert ^ firstTime);
    }
}

/*
 * Clears saved profile progress once, when this object starts.
 */
using UnityEngine;

public class ResetProgressOnOpenWindow : MonoBehaviour 
{
    private void Start()
    {
        ProfileManager.ClearProfileProgress();
    }
}

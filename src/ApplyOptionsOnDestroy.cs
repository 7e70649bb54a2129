/*
 * Calls Options.ApplyOptions when the object carrying this component is destroyed.
 */
using UnityEngine;

public class ApplyOptionsOnDestroy : MonoBehaviour
{
    private void OnDestroy()
    {
        Options.ApplyOptions();
    }
}

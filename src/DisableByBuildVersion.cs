/*
 * When AbstractByBuildVersion reports a disabled build version, disables each listed component
 * that is still assigned. If DisableLocalGameobject is set, it also deactivates this GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableByBuildVersion : AbstractByBuildVersion
{
    public bool DisableLocalGameobject = false;
    public List<MonoBehaviour> ConmponentsToDisable = new List<MonoBehaviour>();

    protected override void HandleDisabledBuildVersion()
    {
        foreach (MonoBehaviour component in ConmponentsToDisable)
        {
            if (component)
            {
                component.enabled = false;
            }
        }

        if (DisableLocalGameobject)
        {
            gameObject.SetActive(false);
        }
    }
}

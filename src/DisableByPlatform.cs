/*
 * In Start, only the Windows and GOG flags are read. If either is set, the listed components are
 * disabled. If DisableGameObject is set, the object stays active only when both flags are clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableByPlatform : MonoBehaviour
{
    public bool PS4 = false;
    public bool PS5 = false;
    public bool XboxOne = true;
    public bool XboxSeriesX = true;
    public bool Xbox = false;
    public bool Switch = false;
    public bool Windows = false;
    public bool Steam = false;
    public bool EpicGames = false;
    public bool GOG = false;
    public bool OSX = false;

    public bool DisableGameObject = true;
    public List<MonoBehaviour> ConmponentsToDisable = new List<MonoBehaviour>();

    /// <summary>
    /// Set after DisableComponents runs, so the components are disabled only once.
    /// </summary>
    private bool _hasDisabledComponents;

    private void Start()
    {
        bool disable = true;
        // Example: with Windows true, disable is false, so the components are disabled and, with
        // DisableGameObject true, the object is deactivated.
        disable = !Windows && !GOG;

        if (!disable && !_hasDisabledComponents && ConmponentsToDisable.Count > 0)
        {
            DisableComponents();
        }

        if (DisableGameObject)
        {
            gameObject.SetActive(disable);
        }
    }

    private void DisableComponents()
    {
        foreach (MonoBehaviour component in ConmponentsToDisable)
        {
            if (component)
            {
                component.enabled = false;
            }
        }

        _hasDisabledComponents = true;
    }
}

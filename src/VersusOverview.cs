/*
 * Keeps the overview panel in step with the room's versus mode. Start registers the settings
 * library for Photon callbacks, spawns the current mode's overview prefab under the first active
 * UI window, and listens for settings changes. Each change rebuilds the panel only when the room's
 * "C5" mode differs from the cached one.
 */
using Photon.Pun;
using UnityEngine;

public class VersusOverview : MonoBehaviour
{
    /// <summary>
    /// The mode the current panel was built for; the change handler compares against it.
    /// </summary>
    protected VersusMode _cachedVersusMode;
    protected GameObject _instantiatedVersusOverview;

    protected void Start()
    {
        PhotonNetwork.AddCallbackTarget(VersusSettingsLibrary.Init());

        GGWPUNRoomManager.HasCustomProperty("C5", out _cachedVersusMode);
        _instantiatedVersusOverview = Instantiate(VersusSettingsLibrary.GetCurrentSettings().VersusSettingsOverview, UIWindow.ActiveUIWindowStack[0].transform);

        VersusSettings.OnValueChange += VersusSettingsChanged;
    }

    protected void OnDestroy()
    {
        VersusSettings.OnValueChange -= VersusSettingsChanged;
    }

    protected void VersusSettingsChanged()
    {
        GGWPUNRoomManager.HasCustomProperty("C5", out VersusMode versusMode);
        // Setting changes that keep the same mode leave the existing panel in place.
        if (versusMode != _cachedVersusMode)
        {
            _cachedVersusMode = versusMode;
            Destroy(_instantiatedVersusOverview);
            _instantiatedVersusOverview = Instantiate(VersusSettingsLibrary.GetCurrentSettings().VersusSettingsOverview, UIWindow.ActiveUIWindowStack[0].transform);
        }
    }
}

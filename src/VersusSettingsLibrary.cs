/*
 * A ScriptableObject singleton, loaded when first needed, that holds the versus settings for each
 * mode and the list of weapons that can be used. Init loads it once through its addressable
 * reference and fills the weapon list from a copy of the global list. The static getters call Init
 * first and return null if loading failed. In play mode Awake signs up for Photon events, versus
 * mode changes and players joining. A mode change, or a join during versus, calls SyncValues on
 * the current settings, and event code 3 passes its received data to ReceiveSyncData.
 * ForceUsableWeapons replaces the weapon list and makes every player pick again in each weapon
 * category that changed.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class VersusSettingsObjectDictionary : SerializableEnumDictionary<VersusMode, VersusSettings> { }

[CreateAssetMenu(fileName = "VersusSettingsLibrary", menuName = "Custom/Versus Settings Library")]
public class VersusSettingsLibrary : ScriptableObject, IOnEventCallback
{
    public VersusSettingsObjectDictionary AllVersusSettings;

    private static VersusSettingsLibrary _instance;
    public List<Weapon> UsableVersusWeapons = new List<Weapon>();

    public static VersusSettingsLibrary Init()
    {
        if (_instance == null)
        {
            if (ManagerReferences.VersusSettingsLibraryAssetReference != null)
            {
                _instance = AddressableUtility.InstantiateForceLoad<VersusSettingsLibrary>(ManagerReferences.VersusSettingsLibraryAssetReference);

                if (_instance != null)
                {
                    // This is a new list, so later changes to the usable weapons do not change the
                    // global list.
                    _instance.UsableVersusWeapons = new List<Weapon>(ZENMERENGlobalSettings.AllWeapons);
                }
            }
            else
            {
                Debug.LogError("Versus settings library asset reference was null when trying to init it!");
            }
        }

        return _instance;
    }

    private void Awake()
    {
        if (Application.isPlaying)
        {
            PhotonNetwork.AddCallbackTarget(this);
            GameSettings.OnChangedVersusMode += OnChangedVersusSettings;
            GGWPUNRoomManager.Instance.OnPlayerJoinedRoomEvent += OnRoomStatusChanged;
        }
    }

    private void OnChangedVersusSettings()
    {
        GetCurrentSettings()?.SyncValues();
    }

    public static VersusSettings GetSettings(VersusMode mode)
    {
        // Init returns the instance, and a Unity object that is missing or destroyed counts as
        // false, so null comes back if loading failed.
        if (Init())
        {
            return _instance.AllVersusSettings[mode];
        }

        return null;
    }

    public static List<Weapon> GetUsableWeapons()
    {
        if (Init())
        {
            return _instance.UsableVersusWeapons;
        }

        return null;
    }

    public static List<Weapon> GetAllPossibleWeapons()
    {
        return ZENMERENGlobalSettings.AllWeapons;
    }

    public static VersusSettings GetCurrentSettings()
    {
        return GetSettings(GameSettings.SelectedVersusMode);
    }

    public void OnEvent(EventData photonEvent)
    {
        // Only events with code 3 carry settings, and their custom data is an object array.
        if (photonEvent.Code == 3)
        {
            GetCurrentSettings().ReceiveSyncData((object[])photonEvent.CustomData);
        }
    }

    protected void OnRoomStatusChanged(Player player)
    {
        // Joins outside versus do not start a settings sync.
        if (GameSettings.IsVersus)
        {
            OnChangedVersusSettings();
        }
    }

    public static void ForceUsableWeapons(List<Weapon> weapons)
    {
        if (Init())
        {
            // Collects the categories whose contents changed, from weapons removed and weapons
            // added. For example, going from pistol A and rifle B to pistol A and shotgun C gives
            // rifle and shotgun.
            HashSet<WeaponCategory> weaponCategoriesToRenderm = new HashSet<WeaponCategory>();
            foreach (Weapon currentlyUsableWeapon in _instance.UsableVersusWeapons)
            {
                if (!weapons.Contains(currentlyUsableWeapon))
                {
                    weaponCategoriesToRenderm.Add(currentlyUsableWeapon.Category);
                }
            }

            foreach (Weapon weapon in weapons)
            {
                if (!_instance.UsableVersusWeapons.Contains(weapon))
                {
                    weaponCategoriesToRenderm.Add(weapon.Category);
                }
            }

            // The caller's list is stored as it is, not copied.
            _instance.UsableVersusWeapons = weapons;

            // This runs after the list is replaced and before the loadouts are updated.
            ProfileManager.MakeUsableVersusWeaponsAvailable();

            foreach (ZENMERENPlayer player in GameManager.Players)
            {
                if (player && player.Loadout)
                {
                    foreach (WeaponCategory category in weaponCategoriesToRenderm)
                    {
                        // Each player gets the first available weapon again in every category that
                        // changed.
                        player.Loadout.GiveFirstAvailableVersusWeaponOfCategory(category);
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        GameSettings.OnChangedVersusMode -= OnChangedVersusSettings;
        // The room manager may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (GGWPUNRoomManager.Instance != null)
        {
            GGWPUNRoomManager.Instance.OnPlayerJoinedRoomEvent -= OnRoomStatusChanged;
        }
    }
}

/*
 * Calls ProfileManager.StoreReset once, when this object wakes.
 */
using UnityEngine;

public class ResetUnlockedWeaponsToCampaign : MonoBehaviour
{
    private void Awake()
    {
        ProfileManager.StoreReset();
    }
}

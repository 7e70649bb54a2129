/*
 * Spawns a copy of a scrolling label under this transform each time ProfileManager reports
 * currency added or removed, showing "+ n" or "- n". With no label assigned, it disables itself
 * and never subscribes. Removing handlers that were never added, as OnDestroy may do then, has no
 * effect on C# events.
 */
using UnityEngine;
using UnityEngine.Device;

public class SpawnScrollingItemOnCurrencyChange : MonoBehaviour
{
    public UIScrollingLabel LabelToSpawnOnCurrencyChange;

    private void Awake()
    {
        if(!LabelToSpawnOnCurrencyChange) 
        {
            enabled = false;
            return;
        }
        ProfileManager.OnCurrencyAdded += OnCurrencyAdded;
        ProfileManager.OnCurrencyRemoved += OnCurrencyRemoved;
    }


    public void OnCurrencyAdded(int amount)
    {
        if(LabelToSpawnOnCurrencyChange)
        {
            var instance =Instantiate(LabelToSpawnOnCurrencyChange, transform);

            // The amount is printed as given; the sign comes only from the prefix.
            instance.SetText("+ "+amount.ToString());
        }
    }

    public void OnCurrencyRemoved(int amount)
    {
        if (LabelToSpawnOnCurrencyChange)
        {
            var instance = Instantiate(LabelToSpawnOnCurrencyChange, transform);

            instance.SetText("- " + amount.ToString());
        }
    }

    private void OnDestroy()
    {
        ProfileManager.OnCurrencyAdded -= OnCurrencyAdded;
        ProfileManager.OnCurrencyRemoved -= OnCurrencyRemoved;
    }
}

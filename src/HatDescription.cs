/*
 * ScriptableObject describing a hat: localised name and description, sprite, store visibility,
 * price and index. Implicit operators convert between a hat and its index, and unlock and purchase
 * state are read from ProfileManager.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "Hat_", menuName = "Custom/Hat Description asset")]
public class HatDescription : ScriptableObject
{
    [Header("Hat Details")]    
    public LocalizedString Name;
    public LocalizedString Description;
    public bool VisibleInStore = false;

    [Header("Linked Visuals")]
    public Sprite Sprite;

    public int HatIndex = -1;
    [HideInInspectorIfNot("VisibleInStore")]
    public int Value = 10;

    /// <summary>
    /// A hat can be bought only if it is shown in the store, affordable and not yet unlocked.
    /// </summary>
    public bool CanPurchase => VisibleInStore && ProfileManager.Currency >= Value && !Unlocked;
    public bool Unlocked => ProfileManager.IsHatUnlocked(this);

    public string SkinName;
    
    
    public static implicit operator HatDescription(int id)
    { 
        return PUNHatReferenceManager.GetAtIndex(id);
    }

    public static implicit operator int(HatDescription id)
    {
        // A null or destroyed hat converts to -1.
        if (!id) return -1;
        return id.HatIndex;
    }
}

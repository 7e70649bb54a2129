using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is used to diaply information about an in-game item and allows the user to purchase it.
/// </summary>
public class SampleInGamePurchasableItem : MonoBehaviour
{
    /// <summary>
    /// Public so they can be wired up in the Unity editor. This class never writes them.
    /// </summary>
    public Text titleUIElement;
    public Text priceUIElement;
    public Text ownedUIElement;

    public void Purchase()
    {

    }
}

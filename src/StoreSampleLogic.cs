using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This class handles the logic for all of the Store sample.
/// </summary>
public class StoreSampleLogic : MonoBehaviour
{

    public GameObject inGamePurchasableItemPrefab;
    public Transform canvasTransform;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// This function is called when the ShowDLC button is clicked.
    /// </summary>
    public void ShowDLC()
    {

    }
}

/*
 * Holds a serialized TMP_Text reference; Start does nothing with it.
 */
using TMPro;
using UnityEngine;

public class ProfileInfoDisplay : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _profileTextDisplay;

    void Start()
    {
    }
}

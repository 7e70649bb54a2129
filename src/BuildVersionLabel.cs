/*
 * Shows the application version after "V: " and cuts it at the first underscore, so "1.4.2_318"
 * displays as "V: 1.4.2".
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class BuildVersionLabel : MonoBehaviour
{
    void Start()
    {
        TMP_Text text = GetComponent<TMP_Text>();
        string version = Application.version;
        int buildVersionIndex = version.IndexOf('_');

        text.text = "V: " + (buildVersionIndex > 0 ? version.Substring(0, buildVersionIndex) : version);
    }
}

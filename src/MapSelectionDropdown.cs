/*
 * Fills a dropdown with the names of all versus or all campaign levels and keeps the matching
 * selected level in the game settings in step with the chosen option. An option's index is used
 * directly as an index into the level list, so both must stay in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Dropdown))]
public class MapSelectionDropdown : MonoBehaviour
{
    public bool IsVersus;

    private void Awake()
    {
        TMP_Dropdown dropDown = GetComponent<TMP_Dropdown>();

        List<TMP_Dropdown.OptionData> enumNames = new List<TMP_Dropdown.OptionData>();

        dropDown.ClearOptions();
        foreach (LevelDescription level in GetUsedLevelCollection())
        {
            enumNames.Add(new TMP_Dropdown.OptionData((string)level.LevelName));
        }

        dropDown.AddOptions(enumNames);

        dropDown.onValueChanged.AddListener((int a) => {

            if (IsVersus)
            {
                GameSettings.SelectedVersusLevel = GetUsedLevelCollection()[dropDown.value];
            }
            else
            {
                GameSettings.SelectedCampaignLevel = GetUsedLevelCollection()[dropDown.value];
            }
        });

        // Setting the value to the stored level's position makes the dropdown show the current
        // choice.
        dropDown.value = GetUsedLevelCollection().FindIndex(levelDesc => levelDesc == (IsVersus ? GameSettings.SelectedVersusLevel : GameSettings.SelectedCampaignLevel));

        if (IsVersus)
        {
            // The stored level is written back to itself through the same setting.
            GameSettings.SelectedVersusLevel = GameSettings.SelectedVersusLevel;
        }
        else
        {
            GameSettings.SelectedCampaignLevel = GameSettings.SelectedCampaignLevel;
        }
    }

    private List<LevelDescription> GetUsedLevelCollection()
    {
        if (IsVersus)
        {
            return LevelCollection.VersusLevels;
        }
        else
        {
            return LevelCollection.CampaignLevels;
        }
    }
}

/*
 * Loads a level when pressed, first creating a room if none is joined, and records campaign levels
 * as the selected campaign level.
 */
using UnityEngine;

public class LoadAndStartLevelButton : UIButton
{
    public GameObject LoadingScreenInfo;
    public SceneReference SceneToLoad;
    [Tooltip("Do we try to replicate this scene across the network.")]
    public bool NetworkSync = true;

    public bool ResetStartingCheckpoint = true;

    public bool ForceCampaign;

    public override void OnButtonPress()
    {
        // OpenLevel runs only after room creation reports back with its success flag; inside a
        // room it runs at once.
        if (!GGWPUNRoomManager.InRoom)
            StartCoroutine(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(false, false, ""), (bool createSuccess) => OpenLevel(createSuccess), null));
        else
            OpenLevel(true);
    }

    private bool OpenLevel(bool success)
    {
        if (ResetStartingCheckpoint)
        {
            Checkpoint.ResetLastActivatedCheckpoint();
        }

        // The level comes from the assigned scene when it is valid, otherwise from the selected
        // campaign level when forced, otherwise from the selected level.
        LevelDescription level = null;
        if (SceneToLoad.IsValid)
        {
            level = LevelCollection.GetLevelFromSceneReference(SceneToLoad);
        }
        else if (ForceCampaign)
        {
            level = GameSettings.SelectedCampaignLevel;
        }
        else
        {
            level = GameSettings.SelectedLevel;
        }

        if (level != null)
        {
            GGWPUNLevelLoadManager.LoadLevel(level, LoadingScreenInfo);

            // Only levels in the campaign list update the stored campaign selection, so other
            // levels leave it untouched.
            if (LevelCollection.CampaignLevels.Contains(level))
            {
                GameSettings.SelectedCampaignLevel = level;
            }
        }
        else
        {
            Debug.LogError("Failed to load level, no selected level or valid scene was found");
            return false;
        }

        return true;
    }
}

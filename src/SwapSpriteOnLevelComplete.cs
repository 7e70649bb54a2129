/*
 * In Awake, sets the Image's sprite to LevelCompleteSprite if the referenced level is complete in
 * the profile. It searches campaign levels first and then versus levels, matching on the scene
 * asset reference. An invalid reference or no match leaves the sprite alone. A level completed
 * later does not change the sprite until the next Awake.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SwapSpriteOnLevelComplete : MonoBehaviour
{

    public SceneReference CompletedLevelToSwapOn;

    public Sprite LevelCompleteSprite;

    private void Awake()
    {
        if (!CompletedLevelToSwapOn.IsValid)
        {
            return;
        }

        var level = LevelCollection.CampaignLevels.FirstOrDefault(map => map.Scene.SceneAssetReference == CompletedLevelToSwapOn.SceneAssetReference);
        if (level == null)
        {
            level = LevelCollection.VersusLevels.FirstOrDefault(map => map.Scene.SceneAssetReference == CompletedLevelToSwapOn.SceneAssetReference);
        }
        if (level == null)
        {
            return;
        }

        if (ProfileManager.IsLevelComplete(level))
        {
            GetComponent<Image>().sprite = LevelCompleteSprite;
        }
    }
}

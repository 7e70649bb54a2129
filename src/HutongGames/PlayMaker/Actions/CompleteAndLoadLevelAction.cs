/*
 * On state entry, passes the GameObject held in AdditionalLoadingScreenInfo and the
 * AltWindowOnreturnToMainMenu window to LevelManager.CompleteAndLoadNextLevel. The action never
 * calls Finish, so it stays active until its state is left.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("Mark the current level as complete and attempt to load the next level.")]
    public class CompleteAndLoadLevelAction : FsmStateAction
    {
        public FsmGameObject AdditionalLoadingScreenInfo;
        public UIWindow AltWindowOnreturnToMainMenu;

        public override void OnEnter()
        {
            LevelManager.CompleteAndLoadNextLevel(AdditionalLoadingScreenInfo.Value, AltWindowOnreturnToMainMenu);
        }
    }
}

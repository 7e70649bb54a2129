/*
 * Instantiates the prompt prefab under the canvas from CanvasManager and initializes its
 * HandleFirstTimeWaaaghPrompt component when one is present.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GUI)]
    public class SpawnFirstTimeWaaaghPrompt : FsmStateAction
    {
        public FsmGameObject FirstTimeWaaagPrompt;

        public override void OnEnter()
        {
            GameObject gameObject = Object.Instantiate(FirstTimeWaaagPrompt.Value, CanvasManager.GetCanvasTransform());
            HandleFirstTimeWaaaghPrompt component = gameObject.GetComponent<HandleFirstTimeWaaaghPrompt>();
            // A prefab without this component is still spawned, only not initialized.
            if (component)
            {
                component.Initialize();
            }
            Finish();
        }
    }
}

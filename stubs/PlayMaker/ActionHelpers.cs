// Stand-in for PlayMaker's ActionHelpers (HutongGames.PlayMaker): lookups shared by actions.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public static class ActionHelpers
    {
        // The FSM on the GameObject with that name, or its first FSM when no name is given.
        public static PlayMakerFSM GetGameObjectFsm(GameObject go, string fsmName)
        {
            if (go == null)
            {
                return null;
            }
            foreach (PlayMakerFSM component in go.GetComponents<PlayMakerFSM>())
            {
                if (string.IsNullOrEmpty(fsmName) || component.Fsm.Name == fsmName)
                {
                    return component;
                }
            }
            return null;
        }

        // An error text when a GameObject used for 2D physics events has neither a collider nor a body.
        public static string CheckPhysics2dSetup(GameObject go)
        {
            if (go == null)
            {
                return string.Empty;
            }
            if (go.GetComponent<Collider2D>() == null && go.GetComponent<Rigidbody2D>() == null)
            {
                return "GameObject requires a Rigidbody2D or Collider2D component!\n";
            }
            return string.Empty;
        }
    }
}

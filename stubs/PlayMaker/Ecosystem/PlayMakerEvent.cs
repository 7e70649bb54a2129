// Stand-in for PlayMaker's ecosystem event helpers (HutongGames.PlayMaker.Ecosystem.Utils): an event name
// to send to the FSMs on a target GameObject.
using UnityEngine;

namespace HutongGames.PlayMaker.Ecosystem.Utils
{
    [System.Serializable]
    public class PlayMakerEventTarget
    {
        public GameObject gameObject;
    }

    [System.Serializable]
    public class PlayMakerEvent
    {
        public string eventName;

        public void SendEvent(PlayMakerFSM fromFsm, PlayMakerEventTarget eventTarget, bool debug)
        {
            if (eventTarget == null || eventTarget.gameObject == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }
            if (debug)
            {
                Debug.Log("Sending event " + eventName + " to " + eventTarget.gameObject.name);
            }
            foreach (PlayMakerFSM target in eventTarget.gameObject.GetComponents<PlayMakerFSM>())
            {
                target.SendEvent(eventName);
            }
        }
    }
}

// Stand-in for the Unity engine's MonoBehaviour: the base of the game's scripts. The frame loop (EngineLoop)
// calls its lifecycle methods by name; coroutines run on the loop's scheduler.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enabledState;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.StopCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.RemoveCoroutines(this);
        }
    }
}

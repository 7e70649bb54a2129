// Stand-in for the Rewired input library's InputManager component: while it lives ReInput is ready
// (it is kept across scene loads, as the library's default does).
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ReInput.Initialize(this);
        }

        private void OnDestroy()
        {
            ReInput.Shutdown(this);
        }
    }
}

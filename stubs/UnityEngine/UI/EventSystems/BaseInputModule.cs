// Stand-in for the Unity engine's UnityEngine.EventSystems.BaseInputModule: the base of input
// modules; the current EventSystem calls Process on its enabled module once a frame.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        public abstract void Process();
    }
}

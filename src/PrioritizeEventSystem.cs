/*
 * Finds another RewiredEventSystem, first among the ancestors and otherwise EventSystem.current.
 * One frame after Awake it disables that event system along with its input module and reselect
 * component. OnDestroy enables them again, so they stay off only while this component exists.
 */
using System.Collections;
using UnityEngine;
using Rewired.Integration.UnityUI;
using UnityEngine.EventSystems;

public class PrioritizeEventSystem : MonoBehaviour
{
    // We want this event system to be prioritized.
    protected RewiredEventSystem _parentEventSystem;
    protected RewiredStandaloneInputModule _parentInputModule;
    protected ReselectLastOnNavigationInput _parentNavigationInput;

    protected void Awake()
    {
        // The search starts at the parent, so a RewiredEventSystem on this same object is not
        // picked up.
        _parentEventSystem = this.transform.parent ? this.transform.parent.GetComponentInParent<RewiredEventSystem>() : null;

        // If not in hierarchy, try using EventSystem.current
        if (!_parentEventSystem)
        {
            if (EventSystem.current && EventSystem.current != GetComponent<RewiredEventSystem>())
            {
                // The cast gives null when the current system is a plain EventSystem. In that case
                // nothing is found and nothing is disabled.
                _parentEventSystem = EventSystem.current as RewiredEventSystem;
            }
        }

        // Found parent event system, get relevant components.
        if (_parentEventSystem)
        {
            _parentInputModule = _parentEventSystem.GetComponent<RewiredStandaloneInputModule>();
            _parentNavigationInput = _parentEventSystem.GetComponent<ReselectLastOnNavigationInput>();
        }

        // Start routine for disabling the parent's event system
        StartCoroutine(DisableParentEventSystem());
    }

    /// <summary>
    /// Each component is checked before it is disabled, because any of them may be missing or
    /// destroyed by the time the frame passes.
    /// </summary>
    private IEnumerator DisableParentEventSystem()
    {
        // Wait for 1 frame
        yield return null;

        // disable found parent event system.
        if (_parentEventSystem)
        {
            _parentEventSystem.enabled = false;
        }
        if (_parentInputModule)
        {
            _parentInputModule.enabled = false;
        }
        if (_parentNavigationInput)
        {
            _parentNavigationInput.enabled = false;
        }
    }

    /// <summary>
    /// This restores the components whether or not the coroutine ever ran. If any were destroyed,
    /// Unity's null check skips them.
    /// </summary>
    protected void OnDestroy()
    {
        if (_parentEventSystem)
        {
            _parentEventSystem.enabled = true;
        }
        if (_parentInputModule)
        {
            _parentInputModule.enabled = true;
        }
        if (_parentNavigationInput)
        {
            _parentNavigationInput.enabled = true;
        }

    }
}

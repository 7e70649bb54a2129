/*
 * Ranks renderers by position through their sortingOrder. Each instance that has a MeshRenderer
 * adds itself to a shared static list in Start. One coroutine, started by the first instance,
 * re-sorts that list every frame and writes each object's list index as its sortingOrder.
 * OnDestroy removes the instance so the loop no longer touches it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
public class LayerAutoSort : MonoBehaviour
{
    private static List<LayerAutoSort> AutoSortObjects = new List<LayerAutoSort>();
    private static Coroutine AutoSortEnumerator = null;
    private MeshRenderer _renderer;
    private bool _lowerPriority;

    private void Start()
    {
        _renderer = GetComponent<MeshRenderer>();

        // Depth Manager
        if (AutoSortEnumerator == null)
        {
            AutoSortEnumerator = CoroutineAssistant.AssistCoroutine(AutoSorter());
        }
        if(_renderer)
        {
            AutoSortObjects.Add(this);
        }
    }

    public void SwitchToLowerPriority()
    {
        _lowerPriority = true;
    }

    // Static Auto Sorter can be shared across all instances
    static IEnumerator AutoSorter()
    {
        while (true)
        {
            // Objects switched to lower priority sort first, so they get the smallest orders.
            // Within a group, larger x comes first and then larger y, so of two objects at x 3 and
            // x 1, the one at x 3 gets order 0.
            AutoSortObjects.Sort((objA, objB) => {
                if (objA._lowerPriority == objB._lowerPriority)
                {
                    if (objA.transform.position.x != objB.transform.position.x)
                        return objA.transform.position.x > objB.transform.position.x ? -1 : 1;
                    else
                        return objA.transform.position.y != objB.transform.position.y ? (objA.transform.position.y > objB.transform.position.y ? -1 : 1) : 0;
                }
                else
                    return objA._lowerPriority ? -1 : 1;
            });

            for (int i = 0; i < AutoSortObjects.Count; i++)
            {
                AutoSortObjects[i].SetOrder(i);
            }

            yield return null;
        }
    }

    private void SetOrder(int order)
    {
        _renderer.sortingOrder = order;
    }

     private void OnDestroy()
    {
        AutoSortObjects.Remove(this);
    }
}

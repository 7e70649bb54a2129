/*
 * Wires explicit controller navigation between a column of category toggles and their rows of ban
 * toggles, one frame after Start. Category i pairs with _banGroups[i] by index. A category moves
 * right into the first toggle of its row. Toggles in a row link left and right to their neighbours
 * and up and down to the same column in the adjacent rows, and the last row moves down to
 * _downFallback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ForceWeaponBanNavigation : MonoBehaviour
{
    [SerializeField]
    protected List<Toggle> _categories = new List<Toggle>();

    [SerializeField]
    protected List<HorizontalLayoutGroup> _banGroups = new List<HorizontalLayoutGroup>();

    [SerializeField]
    protected Toggle _downFallback;

    protected void Start()
    {
        StartCoroutine(ForceNavigation());
    }

    protected IEnumerator ForceNavigation()
    {
        // Waits one frame, after every Start in the scene has run, before the row children are
        // read.
        yield return null;
        for (int i = 0; i < _categories.Count; i++)
        {
            Toggle toggle = _categories[i];
            HorizontalLayoutGroup group = _banGroups[i];

            // Navigation is a struct, so the edited copies only take effect when they are assigned
            // back at the end of each loop.
            Navigation toggleNavigation = toggle.navigation;
            toggleNavigation.mode = Navigation.Mode.Explicit;
            toggleNavigation.selectOnRight = group.transform.GetChild(0).GetComponent<Toggle>();
        
            for (int j = 0; j < group.transform.childCount; j++)
            {
                Toggle child = group.transform.GetChild(j).GetComponent<Toggle>();
                Navigation childNavigation = child.navigation;
                childNavigation.mode = Navigation.Mode.Explicit;
                if (j == 0)
                {
                    toggleNavigation.selectOnRight = child;
                    childNavigation.selectOnLeft = toggle;
                }
                else
                {
                    // The first toggle in a row moves left back to its category; the others move
                    // left to the previous toggle.
                    childNavigation.selectOnLeft = group.transform.GetChild(j - 1).GetComponent<Toggle>();
                }

                if (j < group.transform.childCount - 1)
                {
                    childNavigation.selectOnRight = group.transform.GetChild(j + 1).GetComponent<Toggle>();
                }

                if (i > 0)
                {
                    // Vertical moves keep the column index j, so the adjacent rows need at least
                    // as many children as this one.
                    childNavigation.selectOnUp = _banGroups[i - 1].transform.GetChild(j).GetComponent<Toggle>();
                }

                if (i < _categories.Count - 1)
                {
                    childNavigation.selectOnDown = _banGroups[i + 1].transform.GetChild(j).GetComponent<Toggle>();
                }
                else
                {
                    // The bottom row has no row below it and moves down to the fallback toggle.
                    childNavigation.selectOnDown = _downFallback;
                }

                child.navigation = childNavigation;
            }

            toggle.navigation = toggleNavigation;
        }
    }
}

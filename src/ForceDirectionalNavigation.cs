/*
 * Gives every interactable Selectable in the list explicit navigation. The arrow named by
 * Direction goes to the next interactable entry and the opposite arrow goes to the previous one.
 * Searches wrap around the list when Loop is set; otherwise the link at an end is left null.
 * Non-interactable entries are skipped as targets and keep their own navigation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ForceDirectionalNavigation : MonoBehaviour
{
    public bool Loop = true;
    /// <summary>
    /// ED_None switches the mode to Explicit but keeps whatever explicit targets the navigation
    /// already had.
    /// </summary>
    public Direction Direction;
    public List<Selectable> SelectablesToLink;

    void Start()
    {
        for (int i = 0; i < SelectablesToLink.Count; i++)
        {
            if (SelectablesToLink[i].interactable)
            {
                // Navigation is a struct, so this copy only takes effect when it is assigned back
                // after the switch.
                Navigation mainNavigation = SelectablesToLink[i].navigation;
                mainNavigation.mode = Navigation.Mode.Explicit;

                // Forward search. With 4 items, i = 3, Loop set and item 0 non-interactable: j = 4
                // wraps to item 0, which is skipped, and item 1 is chosen. If i is the only
                // interactable entry, the wrap returns i itself. The search always ends, because i
                // is interactable.
                Selectable first = null;
                int j = i + 1;
                while (first == null)
                {
                    if (j >= SelectablesToLink.Count)
                    {
                        if (!Loop)
                        {
                            break;
                        }
                        j = 0;
                        first = SelectablesToLink[0];
                    }
                    else
                    {
                        first = SelectablesToLink[j];
                    }

                    if (!first.interactable)
                    {
                        j++;
                        first = null;
                    }
                }


                // Backward search. It mirrors the forward one, wrapping from index -1 to the last
                // entry.
                Selectable second = null;
                int k = i - 1;
                while (second == null)
                {
                    if (k < 0)
                    {
                        if (!Loop)
                        {
                            break;
                        }
                        second = SelectablesToLink[SelectablesToLink.Count - 1];
                        k = SelectablesToLink.Count - 1;
                    }
                    else
                    {
                        second = SelectablesToLink[k];
                    }

                    if (!second.interactable)
                    {
                        k--;
                        second = null;
                    }
                }

                // Example for ED_Down: the next entry becomes selectOnDown and the previous one
                // becomes selectOnUp.
                switch (Direction)
                {
                    case Direction.ED_Up:
                        mainNavigation.selectOnUp = first;
                        mainNavigation.selectOnDown = second;
                        break;
                    case Direction.ED_Down:
                        mainNavigation.selectOnDown = first;
                        mainNavigation.selectOnUp = second;
                        break;
                    case Direction.ED_Left:
                        mainNavigation.selectOnLeft = first;
                        mainNavigation.selectOnRight = second;
                        break;
                    case Direction.ED_Right:
                        mainNavigation.selectOnRight = first;
                        mainNavigation.selectOnLeft = second;
                        break;
                    case Direction.ED_None:
                        break;
                }

                SelectablesToLink[i].navigation = mainNavigation;
            }
        }
    }
}

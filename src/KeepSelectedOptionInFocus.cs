/*
 * Keeps the selected control of a local EventSystem in view inside a ScrollRect. It does this by
 * setting the vertical scrollbar from the selected item's position among its active siblings. It
 * runs on enable and every frame after that.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class KeepSelectedOptionInFocus : MonoBehaviour
{
    [SerializeField]
    protected EventSystem _localSystem;

    protected ScrollRect _scrollRect;

    private void OnEnable()
    {
        _scrollRect = GetComponent<ScrollRect>();

        if (!_localSystem)
        {
            var window = GetComponentInParent<UIWindow>();

            if(window)
            {
                _localSystem = window.LocalEventSystem;
            }
        }

        FocusOnSelected();
    }

    private void Update()
    {
        FocusOnSelected();
    }

    protected void FocusOnSelected()
    {
        if (_localSystem && _localSystem.currentSelectedGameObject)
        {
            Transform selected = _localSystem.currentSelectedGameObject.transform;

            // IsChildOf also accepts deeper descendants. The index is still counted among the
            // siblings under the selected object's own parent.
            if (selected.IsChildOf(_scrollRect.content))
            {
                Transform parent = _localSystem.currentSelectedGameObject.transform.parent;
                int enabledCount = 0;
                int index = 0;

                // Only siblings active in the hierarchy are counted, and index is the selected
                // item's position among them.
                for (int i = 0; i < parent.childCount; i++)
                {
                    if (parent.GetChild(i).gameObject.activeInHierarchy)
                    {
                        if (parent.GetChild(i) == selected)
                        {
                            index = enabledCount;
                        }

                        enabledCount++;
                    }
                }
                if (_scrollRect.verticalScrollbar && enabledCount > 1)
                {
                    // Value 1 is the top. With 5 active items and index 2, the value is 1 - 2/4 =
                    // 0.5. The check for more than one item avoids dividing by zero.
                    _scrollRect.verticalScrollbar.value = 1f - ((float)index / (enabledCount - 1));
                }
            }
        }
    }
}

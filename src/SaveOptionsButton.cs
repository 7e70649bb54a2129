/*
 * Saves all options whenever this object gains UI selection, not when it is clicked.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class SaveOptionsButton : MonoBehaviour, ISelectHandler
{
    public void OnSelect(BaseEventData eventData) {
        Options.SaveAllOptions();
    }
}

/*
 * Manages the content area for a set of TabToggles. Opening a tab destroys every child of
 * TargetTabContentTransform and instantiates the tab's content prefab there. Awake fires the
 * listeners of the toggle that is already on, so content exists from the start. Update moves to
 * the next or previous tab on Rewired input from any player, unless UIWindow.SuspendBackInput is
 * set.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[RequireComponent(typeof(ToggleGroup))]
public class TabToggleGroup : MonoBehaviour
{
    protected ToggleGroup _toggleGroup;

    public Transform TargetTabContentTransform;

    private TabToggle _openTab;
    private void Awake()
    {
        _toggleGroup = GetComponent<ToggleGroup>();

        // Invoking the already active toggle's listener creates the initial tab content.
        Toggle firstActive = _toggleGroup.GetFirstActiveToggle();

        if (!TargetTabContentTransform)
        {
            // Falls back to this object's own transform when no target is assigned.
            TargetTabContentTransform = transform;
        }

        if (firstActive)
        {
            // Invoke calls the listeners directly, reaching TabToggle.ToggleChanged, which also
            // plays its click sound.
            firstActive.onValueChanged.Invoke(true);
        }
    }

    public void OpenTab(TabToggle tab)
    {
        // Reopening the tab that is already shown keeps its current content instead of recreating
        // it.
        if(_openTab == tab)
        {
            return;
        }

        for (int i = 0; i < TargetTabContentTransform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and the indices stay
            // stable during this loop.
            Destroy(TargetTabContentTransform.GetChild(i).gameObject);
        }

        _openTab = tab;
        Instantiate(tab.TabContent, TargetTabContentTransform);

    }

    void Update()
    {
        if (UIWindow.SuspendBackInput) return;

        // Every player is checked, so two players pressing in the same frame move the tab twice.
        foreach (Player player in ReInput.players.Players)
        {
            if (player.GetButtonDown((int)RewiredConsts.Action.NextTab))
            {
                OpenNextTab();
            }

            if (player.GetButtonDown((int)RewiredConsts.Action.PreviousTab))
            {
                OpenPreviousTab();
            }
        }
    }

    public void OpenNextTab()
    {
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        // With no toggle on, IndexOf returns -1, so the search starts at the first toggle; e.g.
        // with 3 toggles and index 2, the next index is (2 + 1) % 3 = 0.
        int index = System.Array.IndexOf(toggles, _toggleGroup.GetFirstActiveToggle());
        Toggle nextToggle;
        do
        {
            index = (index + 1) % toggles.Length;
            nextToggle = toggles[index];
        } while (!nextToggle.interactable);

        // Setting isOn fires the toggle's onValueChanged, which opens the tab through TabToggle.
        nextToggle.isOn = true;
    }

    public void OpenPreviousTab()
    {
        Toggle[] toggles = GetComponentsInChildren<Toggle>();
        int index = System.Array.IndexOf(toggles, _toggleGroup.GetFirstActiveToggle());
        // Wraps backwards, so with 3 toggles, index 0 becomes 2.
        index = index == 0 ? toggles.Length - 1 : index - 1;
        Toggle prevToggle = toggles[index];
        int failedAttempts = 0;
        while (!prevToggle.interactable)
        {
            index = index == 0 ? toggles.Length - 1 : index - 1;
            prevToggle = toggles[index];
            failedAttempts++;
            // Gives up after toggles.Length more steps, so no toggle changes when none is
            // interactable.
            if(failedAttempts >= toggles.Length)
            {
                return;
            }
        }
        prevToggle.isOn = true;
    }
}

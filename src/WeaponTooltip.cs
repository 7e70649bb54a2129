/*
 * When the highlight updates and should be shown, puts a fresh info tooltip under the target
 * transform and gives it the container's linked weapon.
 */
using UnityEngine;

[RequireComponent(typeof(WeaponUIContainer))]
public class WeaponTooltip : AbstractHighlightComponent
{
    [SerializeField]
    private Transform _infoPanelTransformTarget;
    [SerializeField]
    private WeaponInfoTooltipParent _infoPanelPrefab;

    protected override void UpdateHighlight()
    {
        var linkedWeapon = GetComponent<WeaponUIContainer>().LinkedWeapon;
        if (ShouldShowHighlight() && _infoPanelTransformTarget && _infoPanelPrefab)
        {
            // Destroys every existing tooltip under the target first so repeated highlights do not
            // stack tooltips.
            var currentTooltip = _infoPanelTransformTarget.GetComponentsInChildren<WeaponInfoTooltipParent>();
            foreach (var item in currentTooltip)
            {
                Destroy(item.gameObject);
            }

            var tooltip = Instantiate(_infoPanelPrefab, _infoPanelTransformTarget);
            tooltip.SetSelectedWeapon(linkedWeapon);
        }
    }
}

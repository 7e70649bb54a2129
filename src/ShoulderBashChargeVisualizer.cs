/*
 * Builds one charge section per shoulder bash charge under a layout group when an owner is
 * assigned. Each section receives the owner's movement controller and its own index, and draws its
 * fill from the controller's charge count and cooldown. This component only checks that the
 * prefab, controller and layout group exist, and logs a warning and returns if any is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShoulderBashChargeVisualizer : OwnedEntityUI
{
    [SerializeField]
    protected LayoutGroup _chargeSectionTargetLayoutGroup;

    [SerializeField]
    protected ShoulderBashChargeSection _chargeSectionPrefab;

    protected MovementController _movementController;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (_chargeSectionPrefab == null)
        {
            Debug.LogWarning(owner.name + ": Shoulderbash charge prefab not assigned in editor");
            return;
        }

        if (!owner.MovementController)
        {
            Debug.LogWarning(owner.name + " does not have a movementcontroller");
            return;
        }

        if (!_chargeSectionTargetLayoutGroup)
        {
            Debug.LogWarning(owner.name + ": no charge section target layout group has been assigned");
            return;
        }

        _movementController = owner.MovementController;

        // With MaxShoulderBashCharges of 3, this creates sections with indices 0, 1 and 2, in
        // layout order.
        for (int i = 0; i < _movementController.MaxShoulderBashCharges; i++)
        {
            Instantiate(_chargeSectionPrefab, _chargeSectionTargetLayoutGroup.transform).LinkMovementController(_movementController, i);
        }
    }
}

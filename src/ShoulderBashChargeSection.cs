using UnityEngine;
using UnityEngine.UI;

public class ShoulderBashChargeSection : MonoBehaviour
{
    [Header("Scene Objects")]
    [SerializeField]
    protected Image _chargeFillImage;

    /// <summary>
    /// Zero-based charge this section shows.
    /// </summary>
    protected int _index;
    protected MovementController _movementController;

    public void LinkMovementController(MovementController movementController, int index)
    {
        _index = index;
        _movementController = movementController;
        UpdateCharge();
    }

    private void Update()
    {
        UpdateCharge();
    }

    protected void UpdateCharge()
    {
        if(!_movementController)
        {
            return;
        }

        // Used only for the section that is currently recharging, e.g. 1 s into a 4 s cooldown
        // gives 0.25.
        float chargeFill = (_movementController.ShoulderBashCooldownElapsed / _movementController.ShoulderBashChargeCooldown);


        //outside checks if it has enough charges
        if (_movementController.CurrentNumberOfShoulderBashCharges > _index)
        {
            chargeFill = 1.0f;
        }

        // A section exactly at the charge count keeps the cooldown fill; sections above it are
        // empty.
        if (_movementController.CurrentNumberOfShoulderBashCharges < _index)
        {
            chargeFill = 0.0f;
        }

        _chargeFillImage.fillAmount = chargeFill;
    }
}

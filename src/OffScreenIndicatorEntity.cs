/*
 * Spawns an off-screen indicator as a child of this object in Start, points it at this object and
 * colours it. It then hides and shows the indicator with level pause and resume. OnDestroy
 * destroys the instance and removes the pause handlers through the stored LevelManager reference.
 */
using UnityEngine;

public class OffScreenIndicatorEntity : MonoBehaviour
{
    [Header("Prefab")]
    [SerializeField]
    private GameObject _offScreenIndicator;
    [SerializeField]
    private Color _defaultIndicatorColour = Color.white;
    private GameObject _instantiatedIndicatorObject;

    private LevelManager _levelManagerInstanceReference;
    [SerializeField]
    private float _timeBeforeVisible;
    // Start is called before the first frame update
    void Start()
    {
        // The global default prefab is used when none is assigned or the assigned one lacks an
        // OffScreenIndicator component.
        if (!_offScreenIndicator || !_offScreenIndicator.TryGetComponent<OffScreenIndicator>(out var t))
        {
            _offScreenIndicator = ZENMERENGlobalSettings.DefaultOffScreenIndicator;
        }
        _instantiatedIndicatorObject = Instantiate(_offScreenIndicator, transform);

        var indicatorComponent = _instantiatedIndicatorObject.GetComponent<OffScreenIndicator>();
        var entityComponent = gameObject.GetComponent<CoreEntity>();
        
        if (indicatorComponent)
        {
            indicatorComponent.SetTarget(gameObject);
            indicatorComponent.SetColour(_defaultIndicatorColour);
            indicatorComponent.SetTimeBeforeVisible(_timeBeforeVisible);
        }

        // An owned entity's player colour replaces the default colour set just above.
        if (entityComponent && entityComponent.Owner)
        {
            indicatorComponent.SetColour(ZENMERENGlobalSettings.PlayerColours[entityComponent.Owner.PlayerIndex]);
        }
        if (LevelManager.Instance)
        {
            // Kept so OnDestroy unsubscribes from the same instance it subscribed to.
            _levelManagerInstanceReference = LevelManager.Instance;
            _levelManagerInstanceReference.OnPause += DisableUI;
            _levelManagerInstanceReference.OnResume += EnableUI;
        }
    }

    protected void DisableUI()
    {
        _instantiatedIndicatorObject?.SetActive(false);
    }

    protected void EnableUI()
    {
        _instantiatedIndicatorObject?.SetActive(true);
    }

    private void OnDestroy()
    {
        if (_instantiatedIndicatorObject)
        {
            Destroy(_instantiatedIndicatorObject);
        }

        if (_levelManagerInstanceReference)
        {
            _levelManagerInstanceReference.OnPause -= DisableUI;
            _levelManagerInstanceReference.OnResume -= EnableUI;
        }
    }
}

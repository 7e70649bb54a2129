/*
 * Builds a UI prefab instance under the canvas for the CoreEntity on this object and hands that
 * entity to every IOwnedEntityUI inside it. The instance follows level pause and resume. It is
 * torn down when the entity is destroyed, or when an entity without an owner is disabled.
 */
using UnityEngine;

public class OverheadEntityUI : OwnedEntityUI
{
    [Header("Prefab")]
    public GameObject UI;

    private GameObject _overheadUI;

    private LevelManager levelManagerInstanceReference;
    
    private void Start()
    {
        _overheadUI = GameObject.Instantiate(UI, CanvasManager.GetCanvasTransform());
        
        // Owner must be set before the loop below, which passes it to the children.
        SetOwner(gameObject.GetComponent<CoreEntity>());

        var uiChildren = _overheadUI.GetComponentsInChildren<IOwnedEntityUI>();
        foreach (var child in uiChildren)
        {
            child.SetOwner(Owner);
        }

        if (LevelManager.Instance)
        {
            levelManagerInstanceReference = LevelManager.Instance;
            levelManagerInstanceReference.OnPause += DisableUI;
            levelManagerInstanceReference.OnResume += EnableUI;

            // Matches the current pause state, since the UI may be created mid-pause.
            if (LevelManager.Paused)
            {
                DisableUI();
            }
            else
            {
                EnableUI();
            }
        }

        Owner.OnEntityDestroy += DestroySelf;
    }

    protected void DisableUI()
    {
        if (_overheadUI)
        {
            _overheadUI.SetActive(false);
        }
    }

    protected void EnableUI()
    {
        // Resume shows the UI only while this object is active in the hierarchy.
        if (_overheadUI && gameObject.activeInHierarchy)
        {
            _overheadUI.SetActive(true);
        }
    }

    private void DestroySelf(CoreEntity owner)
    {
        // Runs the cleanup only; this component itself stays.
        OnDestroy();
    }

    private void OnDestroy()
    {
        if (_overheadUI)
        {
            Destroy(_overheadUI);
        }

        if (levelManagerInstanceReference)
        {
            levelManagerInstanceReference.OnPause -= DisableUI;
            levelManagerInstanceReference.OnResume -= EnableUI;
        }
    }

    private void OnDisable()
    {
        if (Owner && Owner.Owner == null)
        {
            OnDestroy();
        }
    }

    private void OnEnable()
    {
        // After a teardown, re-enabling rebuilds the UI through Start.
        if (Owner && !_overheadUI)
        {
            Start();
        }
    }
}

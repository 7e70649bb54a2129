/*
 * Swaps a renderer between two materials according to an interactable's Active flag. Unassigned
 * references are searched for in children and parents. If either is still missing the component
 * removes itself; otherwise it applies the material now and on every OnChangeActive.
 */
using UnityEngine;

public class InteractableActiveMaterial : MonoBehaviour
{
    [SerializeField]
    protected Material _inactiveMaterial;

    [SerializeField]
    protected Material _activeMaterial;

    [SerializeField]
    protected Renderer _renderer;

    [SerializeField]
    protected InteractableComponent _interactable;


    private void Awake()
    {
        if (!_renderer)
        {
            _renderer = GetComponentInChildren<Renderer>();
        }
        if (!_interactable)
        {
            _interactable = GetComponentInParent<InteractableComponent>();
        }

        if (!_interactable || !_renderer)
        {
            Destroy(this);
        }
        else
        {
            _interactable.OnChangeActive += UpdateMaterial;
            UpdateMaterial();
        }
    }

    protected void UpdateMaterial()
    {
        _renderer.material = _interactable.Active ? _activeMaterial : _inactiveMaterial;
    }
}

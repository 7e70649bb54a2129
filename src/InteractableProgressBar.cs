/*
 * Copies an interactable's Progress into an image's fill amount every frame. Missing references
 * are searched for in children and parents, and the component removes itself if either is still
 * absent.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class InteractableProgressBar : MonoBehaviour
{
    [SerializeField]
    protected Image _progressBar;

    [SerializeField]
    protected InteractableComponent _interactable;

    private void Awake()
    {
        if (!_progressBar)
        {
            _progressBar = GetComponentInChildren<Image>();
        }
        if (!_interactable)
        {
            _interactable = GetComponentInParent<InteractableComponent>();
        }

        if (!_interactable || !_progressBar)
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        _progressBar.fillAmount = _interactable.Progress;
    }
}

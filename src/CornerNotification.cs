/*
 * Notification that destroys its own GameObject once the animator's base-layer state has played
 * through, and can take a localized title term.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CornerNotification : MonoBehaviour
{
    [SerializeField]
    protected Localize _title;

    [SerializeField]
    protected CanvasGroup _canvasGroup;

    [SerializeField]
    protected Animator _animator;
    protected float _elapsedTime;

    protected void Update()
    {
        if (!_animator) { return; }

        // normalizedTime reaches 1 at the end of the state's first pass.
        if(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
        {
            Destroy(transform.gameObject);
        }
    }

    public void SetTitle(LocalizedString title)
    {
        if (_title)
        {
            _title.mTerm = title.mTerm;
        }
    }

}

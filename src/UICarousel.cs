/*
 * Base for cycling through options with next and prev buttons for the linked player. The buttons
 * are wired only for a local owner and hidden for remote ones. Next and Prev only move _index with
 * wraparound over _options, which must be filled before either runs; subclasses override them to
 * act on the new index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICarousel : PlayerLoadoutComponent
{
    [Header("Scene objects")]
    [SerializeField] protected Button _nextButton;
    [SerializeField] protected Button _prevButton;

    /// <summary>
    /// -1 means nothing is chosen yet: the first Next gives 0 and the first Prev gives the last
    /// option.
    /// </summary>
    protected int _index = -1;
    protected PlayerLoadoutManager _loadoutManager;

    protected System.Array _options;

    private void Awake()
    {
        if (!_nextButton)
        {
            Debug.LogWarning("No next button was assigned, please assign one in the inspector");
        }
        if (!_prevButton)
        {
            Debug.LogWarning("No prev button was assigned, please assign one in the inspector");
        }
    }

    protected override void LinkPlayer(ZENMERENPlayer player)
    {
        _loadoutManager = Owner.Loadout; 
        if (!_loadoutManager)
        {
            Debug.LogWarning("Cannot find a loadoutManager on the player");
            return;
        }
        // Remote players get hidden buttons and no listeners.
        if (!Owner.IsLocal) 
        {
            _prevButton.gameObject.SetActive(false);
            _nextButton.gameObject.SetActive(false);
            return;
        }
    
        _nextButton.onClick.AddListener(Next);
        _prevButton.onClick.AddListener(Prev);
    }

    protected virtual void Next()
    {
        _index++;
        // e.g. with 3 options, index 2 becomes 3 and wraps to 0.
        if (_index >= _options.Length)
        {
            _index = 0;
        }
    }

    protected virtual void Prev()
    {
        _index--;
        // e.g. with 3 options, index 0 becomes -1 and wraps to 2.
        if (_index <= -1)
        {
            _index = _options.Length - 1;
        }
    }
}

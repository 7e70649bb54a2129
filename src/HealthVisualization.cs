/*
 * Fills a health bar either from one owner's HealthComponent or from the summed health of a group
 * of characters. SetOwner picks the mode by whether characters were added beforehand. With an
 * empty list it tracks the owner via UpdateHealth. Otherwise it drops that handler, InitHealth
 * sums the group, and UpdateHealthMulti then applies each member's change to the running total.
 * ToggleWaaaghOverlay swaps the bar colour between its starting colour and the overlay colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthVisualization : OwnedEntityUI
{
    [Header("Scene objects")]
    [SerializeField]
    protected SlowFillingSlicedImage _healthBar;

    protected HealthComponent _ownerHealthComp;
    
    [Header("Information")]
    [SerializeField]
    protected Color _waaaghOverlayColor = Color.grey;

    [SerializeField]
    protected float _effectDuration = 1f;

    protected float _maxHealth;
    /// <summary>
    /// Running sum of group health, adjusted by deltas rather than recomputed.
    /// </summary>
    public float _currentHealth;

    protected bool _showHealth = true;

    protected List<CoreEntity> characters = new List<CoreEntity>();
    public int CharacterCount => characters.Count;
    
    protected Color _baseColor = Color.white;

    private void Awake()
    {
        _baseColor = _healthBar.color;
    }
    
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);
        
        // AddCharacter or AddCharacters must run before SetOwner for group mode to be chosen.
        if (characters.Count == 0)
        {
            if (_healthBar == null)
            {
                Debug.LogWarning(owner.name +
                                 ": Health bar visualization does not have a healthbar assigned in the editor");
                return;
            }

            if (!owner.HasHealthComponent)
            {
                Debug.LogWarning(owner.name + ": No healthComponent to add the visualizer to");
                Destroy(this);
                return;
            }

            _ownerHealthComp = owner.HealthComponent;

            _ownerHealthComp.OnHealthChangedEvent += UpdateHealth;

            _healthBar.ForceFillAmount(_ownerHealthComp.CurrentHealth / _ownerHealthComp.MaxHealth);
        }
        else
        {
            if (_ownerHealthComp)
            {
                _ownerHealthComp.OnHealthChangedEvent -= UpdateHealth;
            }
            InitHealth(owner);
        }
    }

    public void InitHealth(CoreEntity owner) 
    {
        _maxHealth = 0;
        _currentHealth = 0;
        foreach (CoreEntity c in characters) 
        {
            HealthComponent h = c.HealthComponent;
            // Removing before adding keeps one subscription per character when InitHealth runs
            // more than once.
            h.OnHealthChangedEvent -= UpdateHealthMulti;
            h.OnHealthChangedEvent += UpdateHealthMulti;
            _maxHealth += h.MaxHealth;
            _currentHealth += h.CurrentHealth;
        }

        // Example: members at 50/100 and 100/100 give 150/200, a fill of 0.75.
        _healthBar.ForceFillAmount(_currentHealth / _maxHealth);
        
    }

    protected void OnDestroy()
    {
        if (_ownerHealthComp)
        {
            _ownerHealthComp.OnHealthChangedEvent -= UpdateHealth;
        }

        foreach(CoreEntity c in characters)
        {
            if (c)
            {
                c.HealthComponent.OnHealthChangedEvent -= UpdateHealthMulti;
            }
        }
    }

    public void AddCharacter(CoreEntity characterToAdd) 
    {
        characters.Add(characterToAdd);
        
    }

    public void RemoveCharacter(CoreEntity characterToRemove) 
    {
        if (characters.Remove(characterToRemove)) 
        {
            // Only the current total shrinks while _maxHealth keeps the removed member's share, so
            // in the example above removing the 50-health member gives 100/200 = 0.5.
            _currentHealth -= characterToRemove.HealthComponent.CurrentHealth;
            characterToRemove.HealthComponent.OnHealthChangedEvent -= UpdateHealthMulti;
            _healthBar.ForceFillAmount(_currentHealth / _maxHealth);
        }
    }

    public void AddCharacters(List<CoreEntity> charactersToAdd) 
    {
        characters.AddRange(charactersToAdd);
    }

    protected virtual void UpdateHealth(HealthComponent healthComp, CoreEntity source = null, float prevHealth = 0f, float newHealth = 0f)
    {
        _healthBar.FillAmount = healthComp.CurrentHealth / healthComp.MaxHealth;
    }

    public virtual void UpdateHealthMulti(HealthComponent healthComp, CoreEntity source = null, float prevHealth = 0f, float newHealth = 0f)
    {
        // Applies the delta: a member going from 80 to 50 lowers the total by 30, and healing
        // raises it.
        _currentHealth -= prevHealth - newHealth;

        _healthBar.FillAmount = _currentHealth / _maxHealth;
        
    }
    
    protected void ToggleWaaaghOverlay(WAAAGHComponent energyComp, bool bigWaaagh)
    {
        ToggleWaaaghOverlay(energyComp);
    }
    
    /// <summary>
    /// Toggles background of health bar when waaagh is on.
    /// </summary>
    protected void ToggleWaaaghOverlay(WAAAGHComponent energyComp)
    {
        // Flips state on every call, so start and end calls must pair for the colour to match the
        // waaagh state.
        _showHealth = !_showHealth;
        _healthBar.color = _showHealth ? _baseColor : _waaaghOverlayColor;
    }
}

/*
 * Gives a group of enemies one shared overhead health UI: the first enemy to start instantiates
 * the prefab under the canvas and keeps it in static fields, and each enemy adds itself to its
 * HealthVisualization. The UI hides while the level is paused. When an enemy is destroyed or reset
 * it removes itself, and the shared UI is destroyed once health reaches zero or no characters
 * remain.
 */
using UnityEngine;

public class UIOverheadMultipleEnemies : OwnedEntityUI, IImplementResetting
{
    [Header("Prefab")]
    public GameObject UI;
    /// <summary>
    /// Static, so every instance shares one UI object and one health display.
    /// </summary>
    private static GameObject _instantiatedEncounterUI;
    private static HealthVisualization _healthVisualization;

    private LevelManager levelManagerInstanceReference;

    protected void DisableUI() => _instantiatedEncounterUI?.SetActive(false);

    protected void EnableUI() => _instantiatedEncounterUI?.SetActive(true);

    void DestroySelf(CoreEntity owner) => OnDestroy();

    void OnDestroy()
    {
        if(_instantiatedEncounterUI && _healthVisualization)
        {
            // At zero health the whole UI goes at once; otherwise only this enemy is removed.
            if(_healthVisualization._currentHealth <= 0)
            {
                Destroy(_instantiatedEncounterUI);
            }
            else
            {
                _healthVisualization.RemoveCharacter(gameObject.GetComponent<CoreEntity>());

                if(_healthVisualization.CharacterCount <= 0)
                {
                    Destroy(_instantiatedEncounterUI);
                }
            }
        }

        if(levelManagerInstanceReference)
        {
            levelManagerInstanceReference.OnPause -= DisableUI;
            levelManagerInstanceReference.OnResume -= EnableUI;
        }

        if (Owner != null)
        {
            this.Owner.OnEntityDestroy -= DestroySelf;
        }
    }

    public void ResetForReuse()
    {
        // Reuse runs the same teardown as destruction, so ForceStart must run again to rejoin.
        OnDestroy();
    }

    public void ForceAwake() {  }

    public void ForceStart()
    {
        levelManagerInstanceReference = LevelManager.Instance;

        // Unity's null check is true after Destroy, so the next enemy to start creates a fresh UI.
        if(_instantiatedEncounterUI == null) 
        { 
            _instantiatedEncounterUI = Instantiate(UI            , CanvasManager.GetCanvasTransform() );
        }

        // Logic to disable UI during pause
        if (LevelManager.Instance)
        {

            levelManagerInstanceReference.OnPause += DisableUI;
            levelManagerInstanceReference.OnResume += EnableUI;

            if (LevelManager.Paused)
            {
                DisableUI();
            }
            else
            {
                EnableUI();
            }

        }

        SetOwner(gameObject.GetComponent<CoreEntity>());

        IOwnedEntityUI[] childUIs = _instantiatedEncounterUI.GetComponentsInChildren<IOwnedEntityUI>();
        foreach(IOwnedEntityUI childUI in childUIs)
        {
            if(childUI is HealthVisualization)
            {
                _healthVisualization = childUI as HealthVisualization;
                _healthVisualization.AddCharacter(gameObject.GetComponent<CoreEntity>());
                _healthVisualization.InitHealth(null);
            }
            else if(childUI is EnergyShieldVisualization)
            {
                (childUI as EnergyShieldVisualization).Disable();
            }
            else
            {
                childUI.SetOwner(this.Owner);
            }
        }

        this.Owner.OnEntityDestroy += DestroySelf;
    }
}

/*
 * Tracks one encounter's progress as a static value that raises OnChangeProgress whenever it
 * changes, and spawns or destroys the encounter UI under the canvas safe area. A wave can be
 * linked so that each entity removed from it recomputes the progress between two bounds, and
 * linking again or ending the encounter unsubscribes the previous wave first.
 */
using UnityEngine;

/// <summary>
/// A manager that manages the encounters that the players are currently dealing with
/// </summary>
public class EncounterManager
{
    public delegate void OnChangeProgressEvent();
    public static OnChangeProgressEvent OnChangeProgress;

    protected static GameObject _instantiatedEncounterUI;
    protected static Wave _linkedWave;

    protected static float _waveStartProgress;
    protected static float _waveEndProgress;
    protected static float _encounterProgress;
    public static float EncounterProgress
    {
        get
        {
            return _encounterProgress;
        }
        set
        {
            // Equal values are skipped so listeners are not notified when nothing changed.
            if (value == _encounterProgress) return;

            _encounterProgress = value;
            OnChangeProgress?.Invoke();
        }
    }

    public static void StartEncounter(float startProgress = 1f, GameObject encounterUI = null)
    {
        EncounterProgress = startProgress;
        _instantiatedEncounterUI = Object.Instantiate(encounterUI ? encounterUI : GlobalReferences.DefaultEncounterUIPrefab, CanvasManager.GetSafeAreaTransform());
    }

    public static void EndEncounter()
    {
        UnlinkWave();
        if (_instantiatedEncounterUI) Object.Destroy(_instantiatedEncounterUI);
    }

    public static void LinkWave(Wave wave, float waveStartProgress, float waveEndProgress)
    {
        // Unlinking first keeps at most one wave subscribed to OnWaveProgressed.
        UnlinkWave();
        if (!wave) return;

        _linkedWave = wave;
        _waveStartProgress = waveStartProgress;
        _waveEndProgress = waveEndProgress;

        wave.OnEntityRemovedFromWave += OnWaveProgressed;
    }

    protected static void OnWaveProgressed()
    {
        // Progress moves from waveStartProgress toward waveEndProgress as the wave empties: with
        // start 1, end 0.5 and 4 of 10 enemies left, t is 0.4 and the progress becomes 0.7.
        EncounterProgress = Mathf.Lerp(_waveEndProgress, _waveStartProgress, _linkedWave.EntitiesLeft() / (float)_linkedWave.TotalEnemiesInWave);
    }

    public static void UnlinkWave()
    {
        if (!_linkedWave) return;

        _linkedWave.OnEntityRemovedFromWave -= OnWaveProgressed;
        _linkedWave = null;
    }
}

/*
 * Emitter that loads its bank before the normal game-event handling plays music. HandleGameEvent
 * queues the bank when it is not loaded. Load loads the queued bank and waits for sample loading
 * to finish. OnDestroy unloads the bank only when this component loaded it.
 */
using FMODUnity;

public class LoadingScreenMusic : StudioEventEmitter
{
    [BankRef]
    public string Bank;

    private string _toLoad;

    private bool _loaded;

    protected override void HandleGameEvent(EmitterGameEvent gameEvent)
    {
        // Before FMOD is initialised the event is ignored entirely, including the base handling.
        if (!RuntimeManager.IsInitialized)
        {
            return;
        }
        if (!RuntimeManager.LoadedBanks.ContainsKey(Bank))
        {
            _toLoad = Bank;
        }
        Load();
        base.HandleGameEvent(gameEvent);
    }

    public void Load()
    {
        if (_toLoad == null)
        {
            return;
        }
        try
        {
            _loaded = AudioManager.LoadBanks(_toLoad);
        }
        catch (BankLoadException exception)
        {
            RuntimeUtils.DebugLogException(exception);
        }
        RuntimeManager.WaitForAllSampleLoading();
        // Clearing the queue means later game events do not load the bank again.
        _toLoad = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_loaded)
        {
            Unload();
        }
    }

    public void Unload()
    {
        RuntimeManager.UnloadBank(Bank);
    }
}

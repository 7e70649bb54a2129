/*
 * Routes static stat calls to one shared platform implementation created on first use. Each entry
 * point calls Initialize and forwards to the matching abstract member, so callers never hold an
 * instance. Unlike achievements, loading is a plain call, not a coroutine; with GOG the online
 * values arrive later through a listener.
 */
using UnityEngine;

public abstract class PlatformDependentStatImplementation
{
    readonly bool _verbose = true;
    private static PlatformDependentStatImplementation _instance;

    protected abstract void LoadStats_Internal();
    protected abstract void ResetStats_internal();
    protected abstract void UpdateStats_Internal();
    protected abstract void UpdateStat_Internal(StatItem stat);

    protected void LogVerbose(string message)
    {
        if(_verbose)
            Debug.Log(message);
    }

    private static PlatformDependentStatImplementation Initialize()
    {
        if (_instance == null)
        {
            // The first call creates a GOGStatImplementation, and every later call reuses it.
            _instance = new GOGStatImplementation();
            if (_instance == null)
                _instance = new LocalStatImplementation();
        }

        return _instance;
    }

    static public void LoadStats()
    {
        PlatformDependentStatImplementation implementation = Initialize();

        // This returns once the local values are applied; any online request it starts finishes
        // after it returns.
        if (implementation != null)
            implementation.LoadStats_Internal();
    }

    static public void ResetStats()
    {
        PlatformDependentStatImplementation implementation = Initialize();

        if (implementation != null)
            implementation.ResetStats_internal();
    }

    static public void UpdateStats()
    {
        PlatformDependentStatImplementation implementation = Initialize();

        if (implementation != null)
            implementation.UpdateStats_Internal();
    }

    static public void UpdateStat(StatItem stat)
    {
        PlatformDependentStatImplementation implementation = Initialize();

        if (implementation != null)
            implementation.UpdateStat_Internal(stat);
    }
}

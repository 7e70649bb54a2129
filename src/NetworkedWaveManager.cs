/*
 * Keeps a per-client singleton registry that maps integer wave hashes to Wave objects, and relays
 * wave setup to other clients through Photon RPCs. A wave is stored locally by RegisterWave.
 * RegisterEntityWithWave and RegisterBufferWithWave send the wave's hash and name to the other
 * clients. On each receiving client, the matching PunRPC handler resolves the hash through
 * GetOrCreateWave and applies the entity or buffer. Lookups by string hash the id with
 * Animator.StringToHash first.
 */
using UnityEngine;
using System.Collections.Generic;
using Photon.Pun;

public class NetworkedWaveManager : ZENMERENNetworkBehaviour
{
    public static NetworkedWaveManager Instance { get; protected set; }

    /// <summary>
    /// Keyed by Wave.UniqueHash. A later registration with the same hash replaces the earlier
    /// entry.
    /// </summary>
    Dictionary<int, Wave> _registeredWaves = new Dictionary<int, Wave>();

    protected override void PreStartClient()
    {
        base.PreStartClient();
        // The first instance to start becomes Instance. Any later one removes only this component,
        // not its GameObject.
        if (Instance)
        {
            Debug.LogError("There is already a level manager present, destroying this one", this);
            Destroy(this);
            return;
        }
        Instance = this;
    }

    public static void RegisterWave(Wave newWave)
    {
        // ReferenceEquals skips Unity's overloaded equality, so only a true null reference is
        // rejected here.
        if (ReferenceEquals(newWave, null))
        {
            Debug.LogWarning("Tried to register null");
            return;
        }
        if (Instance == null)
        {
            Debug.LogWarning("Failed to register wave with id: " + newWave.UniqueHash + " there was no NetworkedWaveManager present");
            return;
        }
        if (Instance._registeredWaves.ContainsKey(newWave.UniqueHash))
        {
            Debug.LogWarning("Attempting to register wave with hash " + newWave.UniqueHash + " but a wave with this hash already exists. Overriding");
        }
        Instance._registeredWaves[newWave.UniqueHash] = newWave;
    }

    public static void RegisterEntityWithWave(Wave wave, string name, CoreEntity coreEntity)
    {
        // Instance must already exist, because it is dereferenced directly. The string must match
        // the PunRPC method name below.
        Instance.RPCOther("RPCRegisterEntityWithWave", wave.UniqueHash, name, coreEntity);
    }

    public static void RegisterBufferWithWave(Wave wave, string name, int bufferAmount, float bufferValue)
    {
        Instance.RPCOther("RPCRegisterWaveBuffer", wave.UniqueHash, name, bufferAmount, bufferValue);
    }

    [PunRPC]
    void RPCRegisterEntityWithWave(int waveID, string name, CoreEntity coreEntity)
    {
        Wave wave = GetOrCreateWave(waveID, name);
        if (ReferenceEquals(wave, null) || coreEntity == null)
        {
            return;
        }
        wave.AddEntity(coreEntity);
    }

    [PunRPC]
    void RPCRegisterWaveBuffer(int waveID, string name, int bufferAmount, float bufferValue)
    {
        Wave wave = GetOrCreateWave(waveID, name);
        if (wave)
        {
            wave.AddBuffer(bufferAmount, bufferValue);
        }
    }

    /// <summary>
    /// A string id finds a wave only if that wave's UniqueHash equals Animator.StringToHash of the
    /// same string.
    /// </summary>
    public static Wave GetWave(string id)
    {
        return GetWave(Animator.StringToHash(id));
    }

    public static Wave GetWave(int hash)
    {
        if (!Instance)
        {
            return null;
        }
        Wave retVal = null;
        Instance._registeredWaves.TryGetValue(hash, out retVal);
        return retVal;
    }

    /// <summary>
    /// A wave created here is given the hash and name and returned, but it is not added to
    /// _registeredWaves. Later lookups of the same hash will not find it unless RegisterWave is
    /// called with it.
    /// </summary>
    public static Wave GetOrCreateWave(int hash, string name)
    {
        Wave wave = GetWave(hash);
        if (wave == null)
        {
            wave = ScriptableObject.CreateInstance<Wave>();
            wave.Init(hash);
            wave.name = name;
        }

        return wave;
    }

    public static Wave GetOrCreateWave(string id, string name)
    {
        return GetOrCreateWave(Animator.StringToHash(id), name);
    }
}

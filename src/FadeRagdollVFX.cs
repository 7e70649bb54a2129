/*
 * Ties ragdoll particle effects to the ragdoll pool's cleanup. Awake subscribes to the hinge-break
 * FX spawners among its children and, when a parent RagdollPool exists, takes its fade-out time
 * and subscribes to its cleanup event. Cleanup records the fade colour and sets a flag that Update
 * checks to compute how far the fade has progressed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FadeRagdollVFX : MonoBehaviour
{
    #region Private Class
    /// <summary>
    /// Pairs a particle system with its colour before fading; as a struct in a HashSet, entries
    /// compare by both fields.
    /// </summary>
    private struct RagdollParticleInformation
    {
        public Color InitialParticleColor;
        public ParticleSystem RagdollParticle;
    }
    #endregion

    #region Private Fields
    private HashSet<RagdollParticleInformation> _ragdollParticles = new HashSet<RagdollParticleInformation>();

    private float _fadeOutTimer;
    /// <summary>
    /// Fade duration in seconds; 1 unless a parent RagdollPool supplies RagdollFadeOut.
    /// </summary>
    private float _fadeOutTime = 1f;

    private Color _fadeColor;

    private bool _cleanupStarted;

    /// <summary>
    /// Main modules cached per particle system.
    /// </summary>
    private Dictionary<ParticleSystem, ParticleSystem.MainModule> _mainSystemModules = new Dictionary<ParticleSystem, ParticleSystem.MainModule>();
    #endregion
    #region Unity Methods
    void Awake()
    {
        LinkFXSpawners();
        LinkRagdollPool();
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Without a parent pool the default fade time is kept and no cleanup callback is registered.
    /// </summary>
    private void LinkRagdollPool()
    {
        RagdollPool pool = GetComponentInParent<RagdollPool>();

        if (pool)
        {
            _fadeOutTime = pool.RagdollFadeOut;
            pool.OnRagdollCleanup += OnCleanupStarted;
        }
    }

    /// <summary>
    /// Each SpawnFXOnHingeBreak found under this object reports spawned particles to
    /// OnRagdollParticleSpawned.
    /// </summary>
    private void LinkFXSpawners()
    {
        SpawnFXOnHingeBreak[] spawners = GetComponentsInChildren<SpawnFXOnHingeBreak>();

        if (spawners == null || spawners.Length == 0)
            return;

        foreach (SpawnFXOnHingeBreak spawner in spawners)
        {
            spawner.OnVFXSpawned += OnRagdollParticleSpawned;
        }
    }

    private void OnRagdollParticleSpawned(GameObject spawnedParticle)
    {
    }

    /// <summary>
    /// Called by the pool with the colour to fade toward; from then on Update computes the fade
    /// progress.
    /// </summary>
    private void OnCleanupStarted(Color fadeColor)
    {
        _fadeColor = fadeColor;
        _cleanupStarted = true;

    }
    #endregion

    #region Unity Methods
    private void Update()
    {
        if (_cleanupStarted)
        {
            float elapsedTime = _fadeOutTimer;
            // Progress as a fraction of the fade time, e.g. 0.5 s of a 1 s fade gives 0.5.
            float ratio = elapsedTime / _fadeOutTime;
        }
    }
    #endregion
}

/*
 * Plays the assigned particle system whenever this component is re-enabled and stops it when
 * disabled, ignoring the first enable after Awake.
 */
using UnityEngine;

public class ParticleAnimationController : MonoBehaviour
{
    public ParticleSystem Particle;

    protected bool _isInitialCall;

    private void Awake()
    {
        // The flag turns the first OnEnable after Awake into a no-op, so the particle only
        // restarts on later re-enables.
        if (enabled) _isInitialCall = true;
    }

    private void OnEnable()
    {
        if (_isInitialCall)
        {
            _isInitialCall = false;
        }
        else
        {
            StartParticle();
        }
    }

    private void OnDisable()
    {
        if (_isInitialCall) return;
        StopParticle();
    }

    private void StartParticle()
    {
        if (Particle && !Particle.isPlaying)
        {
            Particle.Play();
        }
    }

    private void StopParticle()
    {
        if (Particle && Particle.isPlaying)
        {
            Particle.Stop();
        }
    }
}

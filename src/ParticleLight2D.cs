/*
 * Gives every live particle of the attached particle system its own 2D point light, which follows
 * the particle and takes its size, colour and alpha. Start grows a static particle buffer to the
 * system's max particle count. Each LateUpdate reads the live particles into that buffer and tops
 * up a pool of lights built by CreateParticleLight. It then matches pooled light i to particle i,
 * and deactivates lights beyond the live count. The pool is never shrunk here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Experimental.Rendering.Universal;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleLight2D : MonoBehaviour
{
    [Header("Sorting Layer")]
    [SortingLayerMask]
    public int SortingLayerMask;

    [Header("2D Light Settings")]
    [Tooltip("The intensity is multiplied with the Alpha value of particle.")]
    public float ParticleLightIntensity = 0.2f;
    [Tooltip("The Outer Radius of the light is determined here by multiplying the size of the particle with this value")]
    public float ParticleSizeToLightRadiusMultiplier = 1.2f;
    [Tooltip("The Inner Radius of the light is determined here by multiplying the Outer Radius with this value")]
    public float ParticleLightInnerToOuterRadiusRatio = 0.8f;
    [Tooltip("Does the Light 2D use normal maps")]
    public bool UseNormalMap = true;
    [Tooltip("Tint the light with this color")]
    public Color ColorMultiplier = Color.white;

    /// <summary>
    /// Pool of lights, where index i drives particle i of the current frame.
    /// </summary>
    private List<Light2D> _instances = new List<Light2D>();
    /// <summary>
    /// Static, so every instance shares it. It only grows, so it holds the largest maxParticles
    /// among the systems that have started.
    /// </summary>
    private static ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[0];

    private ParticleSystem _particleSystem;

    private void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();

        if (_particles.Length < _particleSystem.main.maxParticles)
        {
            Array.Resize(ref _particles, _particleSystem.main.maxParticles);
        }
    }

    private void LateUpdate()
    {
        // GetParticles copies the live particles into the buffer and returns their count. Only the
        // first aliveParticles entries are current.
        int aliveParticles = _particleSystem.GetParticles(_particles);

        // The pool grows to the live count and keeps that size when particles die.
        while (_instances.Count < aliveParticles)
        {
            _instances.Add(CreateParticleLight());
        }

        bool worldSpace = _particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World;

        for (int i = 0; i < _instances.Count; i++)
        {
            if (i < aliveParticles)
            {
                _instances[i].gameObject.SetActive(true);

                // Lights are parented to the particle system's transform, so in local simulation
                // space the particle position can be written directly as localPosition.
                if (worldSpace)
                {
                    _instances[i].transform.position = _particles[i].position;
                }
                else
                {
                    _instances[i].transform.localPosition = _particles[i].position;
                }

                // For example, a particle size of 0.5 with multiplier 1.2 gives an outer radius of
                // 0.6, and with ratio 0.8 an inner radius of 0.48.
                _instances[i].pointLightOuterRadius = _particles[i].GetCurrentSize(_particleSystem) * ParticleSizeToLightRadiusMultiplier;
                _instances[i].pointLightInnerRadius = _instances[i].pointLightOuterRadius * ParticleLightInnerToOuterRadiusRatio;

                _instances[i].color = _particles[i].GetCurrentColor(_particleSystem) * ColorMultiplier;
                // The current colour is a Color32, so alpha runs 0 to 255. Dividing by 255 maps it
                // to 0..1, so a fully opaque particle gives intensity 0.2 at the default setting.
                _instances[i].intensity = _particles[i].GetCurrentColor(_particleSystem).a / 255.0f * ParticleLightIntensity;
            }
            else
            {
                _instances[i].gameObject.SetActive(false);
            }
        }
    }

    private Light2D CreateParticleLight()
    {
        GameObject lightGO = new GameObject("Particle light");
        lightGO.transform.parent = _particleSystem.transform;

        Light2D instance = lightGO.AddComponent<Light2D>();

        instance.lightType = Light2D.LightType.Point;

        // These Light2D settings are private fields and are written by reflection. The mask
        // becomes a list of layer IDs through SortingLayerUtility.
        typeof(Light2D)
            .GetField("m_ApplyToSortingLayers", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(instance, SortingLayerUtility.GetSortingLayersFromMask(SortingLayerMask));

        typeof(Light2D)
            .GetField("m_UseNormalMap", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(instance, UseNormalMap);

        return instance;
    }

}

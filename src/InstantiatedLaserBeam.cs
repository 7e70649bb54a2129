/*
 * Drives the visuals, sound and hit detection of one laser beam. The caching methods first collect
 * its line renderers with their base widths, its child particle systems and an impact effect with
 * sound. CastBeam then box-casts along the beam, collects hit health proxies, shortens the beam at
 * a blocker, and places the lines, particles and impact effect to match. DestroyAndCleanUp tears
 * the cached objects down.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class InstantiatedLaserBeam
{
	public Vector2 Offset;
	public GameObject InstantiatedObject;
	public bool UseLineRendererLengthForFirstParticle;
	protected GameObject _instantiatedImpactObject;
	protected ParticleSystem _instantiatedImpactParticleSystem;
	protected FMOD.Studio.EventInstance _audioInstance;

	/// <summary>
	/// Holds the smallest start width among the cached line renderers, which sets the box cast
	/// size. It stays at float.MaxValue until a renderer is cached.
	/// </summary>
	protected float _laserWidth = float.MaxValue;

	/// <summary>
	/// Maps each line renderer to its start width at caching time. Scaling therefore always works
	/// from the base width, never from a previously scaled value.
	/// </summary>
	protected Dictionary<LineRenderer, float> _cachedWidths = new Dictionary<LineRenderer, float>();
	protected List<ParticleSystem> _cachedChildParticles = new List<ParticleSystem>();

	public void CastBeam(Vector2 position, float distance, float relativeWidth, float angle, Vector2 direction, int mask, bool blockedByImpassable, bool blockedByEntities, ref HashSet<HealthComponentProxy> hitHealthProxies, Quaternion nozzleRotation)
	{
		SetLaserWidth(relativeWidth);

		if (direction.x > 0)
		{
			position += (Vector2)((Quaternion.LookRotation(Vector2.right, direction)) * Offset);
		}
		else
		{
			position -= (Vector2)((Quaternion.LookRotation(Vector2.right, direction)) * Offset);
		}

		// Handle Raycasts.
		var originalDistance = distance;
		// The static buffer holds at most 32 hits, so any beyond that are not seen.
		int raycastHits = Physics2D.BoxCastNonAlloc(position, new Vector2(_laserWidth * relativeWidth, _laserWidth * relativeWidth), angle, direction, _raycastHitResultBuffer, distance, mask);
		for (int i = 0; i < raycastHits; i++)
		{
			var raycastResult = _raycastHitResultBuffer[i];

			var healthProxy = raycastResult.collider.GetComponent<HealthComponentProxy>();
			// An impassable hit ends the beam unless it is an entity while entities block; in that
			// case the entity branch below ends it.
			if (blockedByImpassable && (healthProxy == null || !blockedByEntities))
			{
				if (raycastResult.collider.gameObject.layer == PhysicsDefines.ImpassableLayer)
				{
					// Extends the stop point one box width past the hit. For example, a width of
					// 0.2 and a hit at 4 give a beam of 4.2.
					distance = raycastResult.distance + _laserWidth * relativeWidth;
					break;
				}
			}

			if (healthProxy)
			{
				hitHealthProxies.Add(healthProxy);
			}

			// When entities block, the first hit of any kind ends the beam, after its proxy has
			// been recorded.
			if (blockedByEntities)
			{
				distance = raycastResult.distance + _laserWidth * relativeWidth;
				break;
			}
		}

		foreach (var cachedWidth in _cachedWidths)
		{
			cachedWidth.Key.SetPosition(0, position);
			cachedWidth.Key.SetPosition(1, position + direction * distance);
		}

		foreach (var childParticle in _cachedChildParticles)
		{
			childParticle.transform.SetPositionAndRotation(position, nozzleRotation);
		}

		if (UseLineRendererLengthForFirstParticle && _cachedChildParticles.Count > 0 && _cachedChildParticles[0])
		{
			// Stretches the first particle system along x to the beam length, for example 5 for a
			// unit direction and a distance of 5.
			_cachedChildParticles[0].GetComponent<ParticleSystem>().transform.localScale = new Vector3((position + direction * distance - position).magnitude, 1, 1);
		}

		if (_instantiatedImpactObject)
		{
			// A shortened distance means something stopped the beam, so the impact effect moves to
			// its end and plays. An unblocked beam stops the effect and fades its sound.
			if (distance < originalDistance)
			{
				_instantiatedImpactObject.transform.position = position + direction * distance;
				if (_instantiatedImpactParticleSystem)
				{
					_instantiatedImpactParticleSystem.transform.rotation = nozzleRotation;
				}

				if (_instantiatedImpactParticleSystem && !_instantiatedImpactParticleSystem.isPlaying)
				{
					_instantiatedImpactParticleSystem.Play();
				}

				if (!AudioManager.GetIsEventInstancePlaying(_audioInstance))
				{
					_audioInstance.start();
				}
			}
			else
			{
				if (_instantiatedImpactParticleSystem && _instantiatedImpactParticleSystem.isPlaying)
				{
					_instantiatedImpactParticleSystem.Stop();
				}
				if (AudioManager.GetIsEventInstancePlaying(_audioInstance))
				{
					_audioInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				}
			}
		}
	}

	protected static RaycastHit2D[] _raycastHitResultBuffer = new RaycastHit2D[32];

	public void SetLaserWidth(float width)
	{
		foreach(var cachedWidth in _cachedWidths)
		{
			cachedWidth.Key.positionCount = 2;
			// For example, a base width of 0.4 and a relative width of 0.5 give a drawn width of
			// 0.2.
			cachedWidth.Key.startWidth = cachedWidth.Value * width;
			cachedWidth.Key.endWidth = cachedWidth.Value * width;
		}
	}

	public void CacheLineRenderer(LineRenderer renderer)
	{
		_cachedWidths.Add(renderer, renderer.startWidth);

		if (renderer.startWidth < _laserWidth)
		{
			_laserWidth = renderer.startWidth;
		}
	}

	public void CacheChildParticleSystems(List<ParticleSystem> particles)
	{	
		_cachedChildParticles = particles;
	}


	public void CacheImpactFX(ParticleSystem vfx, FMODUnity.EventReference sfx, AudioSettings settings) 
	{
		// Only the first call creates impact objects; later calls return at once.
		if (_instantiatedImpactObject)
		{
			return;
		}

		if (vfx)
		{
			if (vfx.GetComponent<PhotonView>())
			{
				// A networked effect is spawned only by the master client. Other clients get no
				// particle system here and, if there is sound, fall back to the bare object below.
				if (PhotonNetwork.IsMasterClient)
				{
					_instantiatedImpactParticleSystem = GGWPUNUtility.PUNInstantiate<ParticleSystem>(vfx);
					_instantiatedImpactObject = _instantiatedImpactParticleSystem.gameObject;
				}
			}
			else
			{
				_instantiatedImpactParticleSystem = GameObject.Instantiate<ParticleSystem>(vfx);
				_instantiatedImpactObject = _instantiatedImpactParticleSystem.gameObject;
			}
		}

		if (AudioManager.IsValidEvent(sfx))
		{
			if (!_instantiatedImpactObject)
			{
				_instantiatedImpactObject = new GameObject();
			}

			_audioInstance = FMODUnity.RuntimeManager.CreateInstance(sfx);
			FMODUnity.RuntimeManager.AttachInstanceToGameObject(_audioInstance, _instantiatedImpactObject.transform, _instantiatedImpactObject.GetComponent<Rigidbody2D>());
			settings.Apply(_audioInstance);
		}
	}

	public void DestroyAndCleanUp()
	{
		foreach (var instantiatedWidth in _cachedWidths)
		{
			if (instantiatedWidth.Key)
			{
				GameObject.Destroy(instantiatedWidth.Key.gameObject);
			}
		}

		if (_instantiatedImpactParticleSystem)
		{
			if (_instantiatedImpactParticleSystem.isPlaying)
			{
				_instantiatedImpactParticleSystem.Stop();
			}

			// The effect is stopped and left to remove itself rather than destroyed at once. A
			// bare audio holder without particles is destroyed directly below.
			_instantiatedImpactParticleSystem.gameObject.AddComponent<ParticleAutoDestroy>();
		}

		if (AudioManager.GetIsEventInstancePlaying(_audioInstance))
		{
			_audioInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}

		_audioInstance.release();

		if (_instantiatedImpactObject && !_instantiatedImpactParticleSystem)
		{
			GameObject.Destroy(_instantiatedImpactObject);
		}

		_cachedChildParticles.Clear();
		_instantiatedImpactParticleSystem = null;
		_instantiatedImpactObject = null;
	}
}

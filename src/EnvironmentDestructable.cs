/*
 * Destroys an environment object when it is hit hard enough. On destruction it spawns death
 * objects, detaches the listed children with an impulse, plays destruction FX and then destroys
 * itself. Collisions feed their relative velocity into TryDestroy, which can also be called
 * directly with any force.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentDestructable : MonoBehaviour
{
	public FXDescription DestructionFX = new FXDescription();

	[Header("Spawn new objects")]
	public List<DeathObjectDescription> ObjectsToSpawnOnDeath = new List<DeathObjectDescription>();

	[Header("Detach children")]
	public List<GameObject> ChildrenToDetach = new List<GameObject>();

	public float DestructionForceThreshhold;

	public float ForceAwayFromCenterToApply;

	private void OnCollisionEnter2D(Collision2D collision)
	{
		TryDestroy(collision.relativeVelocity);
	}

	public void TryDestroy(Vector2 destroyForce)
	{
		// The force must be strictly greater than the threshold. With a threshold of 0, any
		// non-zero force destroys the object.
		if (destroyForce.magnitude <= DestructionForceThreshhold)
		{
			return;
		}
		foreach (DeathObjectDescription deathObject in ObjectsToSpawnOnDeath)
		{
			if (deathObject == null)
			{
				return;
			}
			deathObject.SpawnObjects(base.transform, destroyForce, 0f);
		}
		foreach (GameObject child in ChildrenToDetach)
		{
			DisconnectChildAndApplyForce(child, destroyForce);
		}
		if (DestructionFX != null)
		{
			DestructionFX.SpawnFX(base.transform.position, base.transform.rotation, null);
		}
		Object.Destroy(base.gameObject);
	}

	public void DisconnectChildAndApplyForce(GameObject child, Vector2 destroyForce)
	{
		if (!child)
		{
			return;
		}
		// The child is activated and unparented before forces apply, so it is not destroyed along
		// with this object.
		child.SetActive(value: true);
		child.transform.SetParent(null);
		if (child.GetComponent<AbstractObjectPool>())
		{
			child.GetComponent<AbstractObjectPool>().RegisterObject();
		}
		// Example: a destroy force of (2, 0), this body moving at (1, 0), the child directly above
		// and a push of 5 give the child an impulse of (3, 5).
		Vector2 force = destroyForce;
		if (GetComponent<Rigidbody2D>())
		{
			force += GetComponent<Rigidbody2D>().velocity;
		}
		// Ragdolled children receive the combined force but no push away from the center.
		if (child.GetComponent<CustomSkeletonRagdoll>())
		{
			child.GetComponent<CustomSkeletonRagdoll>().StartRagdoll(force, "", Vector2.zero, false);
			return;
		}
		if (child.GetComponent<Rigidbody2D>() && !child.GetComponent<Rigidbody2D>().isKinematic)
		{
			force += ForceAwayFromCenterToApply * (Vector2)(child.transform.position - base.transform.position).normalized;
			child.GetComponent<Rigidbody2D>().AddForce(force, ForceMode2D.Impulse);
		}
	}
}

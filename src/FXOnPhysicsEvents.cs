/*
 * Spawns the impact effect, unrotated, at the first contact point of each 2D collision.
 */
using UnityEngine;

public class FXOnPhysicsEvents : MonoBehaviour
{
    public FXDescription ImpactFx;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        ImpactFx.SpawnFX(collision.GetContact(0).point, Quaternion.identity);
    }
}

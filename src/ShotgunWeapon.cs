/*
 * Fires _amountOfProjectiles bullets per nozzle event, each turned by its own random angle, and
 * returns null rather than any one bullet.
 */
using UnityEngine;
using Photon.Pun;

[CreateAssetMenu(menuName = "Custom/Weapons/Shotgun")]
public class ShotgunWeapon : RangedWeapon
{
    [Header("Shotgun")]
    [SerializeField]
    protected int _amountOfProjectiles = 5;
    [SerializeField]
    protected float _spreadAngle = 10.0f;

    protected override GameObject SpawnDamageObject(Vector2 position, Vector2 dir, int nozzleIndex)
    {
        for (int i = 0; i < _amountOfProjectiles; i++)
        {
            float ratio = Random.Range(0.0f, 1.0f);
            if (i % 2 == 0)
            {
                // Even bullets turn one way and odd the other; with _spreadAngle 10 the offset
                // stays within about ±4.2 degrees, since sin(1) ≈ 0.84.
                ratio = -ratio;
            }
            
            Vector2 randomDir = Quaternion.AngleAxis(Mathf.Sin(ratio) * (_spreadAngle / 2.0f), Vector3.forward) * dir;
            AddBullet(position, randomDir, nozzleIndex);
        }

        return null;
    }
    
    /// <summary>
    /// Per-bullet hook; by default each bullet goes through the inherited spawn path.
    /// </summary>
    protected virtual void AddBullet(Vector2 position, Vector2 direction, int nozzleIndex)
    {
        base.SpawnDamageObject(position, direction, nozzleIndex);
    }
}

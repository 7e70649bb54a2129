/*
 * Splits a projectile into several child projectiles fanned around its facing direction. Awake
 * creates the children once under this transform, marks them pooled and leaves them inactive.
 * SetOwner then positions, aims, resets and activates each child. LateUpdate destroys the parent
 * once no child is active in the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProjectileSpreadShotComponent : ProjectileSubComponent
{
    [Header("Spread")]
    [SerializeField]
    protected int _amountOfProjectiles = 5;
    [SerializeField]
    protected float _spreadAngle = 10.0f;
    
    public GameObject SubProjectilePrefab;

    protected List<ProjectileComponent> _spawnedSubProjectiles = new List<ProjectileComponent>();

    protected override void Awake()
    {
        base.Awake();

        InstantiateSubProjectiles();
    }

    private void InstantiateSubProjectiles()
    {
        for (int i = 0; i < _amountOfProjectiles; i++)
        {
            if (SubProjectilePrefab != null)
            {
                GameObject clone = Instantiate(SubProjectilePrefab, transform);
                ProjectileComponent proja = clone.GetComponent<ProjectileComponent>();
                proja.Pooled = true;
                _spawnedSubProjectiles.Add(proja);
                clone.SetActive(false);
            }
        }
    }

    private void LateUpdate()
    {
        if (_spawnedSubProjectiles.Count(proj => proj.gameObject.activeInHierarchy) <= 0)
        {
            _projectileSelf.DestroyProjectile();
        }
    }

    public override void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        base.SetOwner(newOwner, weapon);

        for (int i = 0; i < _spawnedSubProjectiles.Count; i++)
        {
            var subProjectile = _spawnedSubProjectiles[i];

            var rand = Random.Range(0.0f, 1.0f);
            // Even indices negate the random value, so the children alternate between the two
            // sides of the aim direction.
            if (i % 2 == 0)
            {
                rand = -rand;
            }

            // The offset is sin(rand) times half the spread; rand lies in [-1,1], so a 10-degree
            // spread keeps it within about ±4.2 degrees.
            Vector2 dir = Quaternion.AngleAxis(Mathf.Sin(rand) * (_spreadAngle / 2.0f), Vector3.forward) * transform.right;

            if (dir.x < 0.0f)
            {
                subProjectile.transform.localScale.Scale(new Vector3(-1,1,1));
            }

            // Acos of x gives 0 to 180 degrees, and the sign of y selects the lower half, so this
            // recovers the z rotation of the unit direction.
            float angle = Mathf.Acos(dir.x) * Mathf.Rad2Deg * (dir.y < 0.0f ? -1 : 1);

            subProjectile.transform.position = transform.position;
            subProjectile.transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);

            subProjectile.ResetForReuse();
            subProjectile?.SetOwner(Owner, Weapon);
            subProjectile.gameObject.SetActive(true);
        }
    }
}

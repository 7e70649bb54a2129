/*
 * Spawns one networked projectile, but only on the master client. It resolves a world position and
 * rotation from an optional spawn point or the owner, plus optional offsets, and instantiates the
 * prefab as a scene object through GGWPUNUtility. It then stores the result in SpawnedProjectile.
 * If the source entity has a WeaponManagerComponent, the projectile's owner is set to that entity
 * and the weapon in WeaponSlot. The action always finishes within OnEnter.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
        [Tooltip("Spawn a number of NETWORKED missiles in a certain direction")]
        public class FireProjectile : FsmStateAction
        {
                // Input

                [CheckForComponent(typeof(NetworkedProjectileComponent))]
                public FsmGameObject ProjectileToSpawn;
                /// <summary>
                /// Not read by the code in this action.
                /// </summary>
                public EntityTeam ProjectileTeam;
                [Tooltip("Optional Spawn Point.")]
                public FsmGameObject SpawnPoint;
                [Tooltip("If a Spawn Point is defined, this is used as a local offset from the Spawn Point position.")]
                public FsmVector2 SpawnPosition;
                [Tooltip("If a Spawn Point is defined, this is used as a local offset from the Spawn Point rotation")]
                public FsmVector3 SpawnRotation;
                [ActionSection("Weapon Source")]
                public FsmInt WeaponSlot = 0;
                public FsmOwnerDefault SourceCoreEntity;

                // Out
                [ActionSection("Out")]
                public FsmGameObject SpawnedProjectile;

                public override void Reset()
                {
                        ProjectileToSpawn = null;
                        SpawnPoint = null;
                        // UseVariable with no variable bound leaves these as None, so no offset is
                        // applied unless a value or variable is set.
                        SpawnPosition = new FsmVector2() {UseVariable = true};
                        SpawnRotation = new FsmVector3() {UseVariable = true};
                        WeaponSlot = 0;
                }

                public override void OnEnter()
                {
                        // Cleared first, so non-master clients and failed spawns leave null in the
                        // output.
                        SpawnedProjectile.Value = null;
                        // Only the master client spawns; other clients rely on the networked
                        // instantiation to receive the object.
                        if (GGWPUNRoomManager.IsMasterClient)
                        {
                                Fire();
                        }

                        Finish();
                }

                protected void Fire()
                {
                        if(ProjectileToSpawn.Value==null)
                        {
                                Debug.LogError("No Projectile Object assigned", Fsm.Owner);
                                return;
                        }

                        // Without a spawn point, the rotation stays identity and only the owner's
                        // x and y are used.
                        Vector2 spawnpos = Vector2.zero;
                        Quaternion spawnrot = Quaternion.identity;

                        if(SpawnPoint.Value!=null)
                        {
                                spawnpos = SpawnPoint.Value.transform.position;
                                spawnrot = SpawnPoint.Value.transform.rotation;
                        }
                        else
                        {
                                spawnpos = Owner.transform.position;
                        }
                        
                        // The offset is added directly to the world position. Example: a spawn
                        // point at (2,1) with an offset of (0,0.5) gives (2,1.5).
                        if (!SpawnPosition.IsNone)
                        {
                                spawnpos += SpawnPosition.Value;
                        }
                        if (!SpawnRotation.IsNone)
                        {
                                // The Euler angles are added. Example: a spawn point at 90 degrees
                                // about z with an offset of (0,0,45) gives 135 degrees about z.
                                spawnrot = Quaternion.Euler(spawnrot.eulerAngles+SpawnRotation.Value);
                        }

                        GameObject spawned = GGWPUNUtility.PUNInstantiateSceneObject(ProjectileToSpawn.Value, spawnpos, spawnrot, 0, null);

                        SpawnedProjectile.Value = spawned;

                        // The owner link is optional; each missing piece (source object, weapon
                        // manager or ProjectileComponent) silently skips SetOwner.
                        var sourceEntityObj = Fsm.GetOwnerDefaultTarget(SourceCoreEntity);
                        if (sourceEntityObj)
                        {
                                var weaponManager = sourceEntityObj.GetComponent<WeaponManagerComponent>();
                                if (weaponManager)
                                {
                                        ProjectileComponent projectile = spawned.GetComponent<ProjectileComponent>();
                                        if (projectile)
                                        {
                                                // The weapon is looked up by the slot number at the
                                                // moment of firing.
                                                projectile.SetOwner(weaponManager.CoreEntity, weaponManager.GetActiveWeapon(WeaponSlot.Value));
                                        }
                                }
                        }
                }
        }
}

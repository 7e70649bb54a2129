/*
 * When this object is destroyed during play, spawns SpawnCount copies of a prefab around it,
 * skipping application quit and level loads. Each copy starts at the offset position, is pushed
 * out in a random direction up to SpawnRadius, and is rotated per RotationType. Networked prefabs
 * are created through the Photon helpers. The client whose view IsMine spawns them, or the master
 * client when this object has no view. Prefabs without a PhotonView are instantiated locally on
 * every client where the destroy runs.
 */
using UnityEngine;
using Photon.Pun;

public class SpawnOnDestroy : MonoBehaviour
{
    public int SpawnCount = 1;
    public GameObject PrefabToSpawnOnDestroy;
    public Vector2 SpawnOffset = Vector2.zero;
    public float SpawnRadius = 0.0f;
    public RotationType RotationType;

    private bool    _quitting = false;

    void OnDestroy()
    {
        // Destruction during quit or level loading is teardown, so nothing is spawned then.
        if (_quitting == true || GGWPUNLevelLoadManager.LoadingLevel == true)
        {
            return;
        }

        for (int i = 0; i < SpawnCount; i++)
        {
            Spawn();
        }
    }

    private void Spawn()
    {
        Vector3 spawnPosition = transform.position + (Vector3)SpawnOffset;
        // Integer angle from 0 to 359 that sets the scatter direction; the switch below replaces
        // it as the spawn rotation for the three listed RotationTypes, and RandomDirection draws a
        // new angle.
        Quaternion spawnRotation = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0, 360));

        if (SpawnRadius > 0.0f)
        {
            // Distance is uniform along the chosen angle, e.g. SpawnRadius 2 places the copy
            // between 0 and 2 units from the offset point.
            float radius = UnityEngine.Random.Range(0.0f, SpawnRadius);
            spawnPosition += (spawnRotation * Vector3.right) * radius;
        }

        switch (RotationType)
        {
            case RotationType.FixedRotation:
                {
                    spawnRotation = PrefabToSpawnOnDestroy.transform.rotation;
                }
                break;
            case RotationType.MatchedParentRotation:
                {
                    spawnRotation = transform.rotation;
                }
                break;
            case RotationType.RandomDirection:
                {
                    spawnRotation = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0, 360));
                }
                break;
        }

        if (PrefabToSpawnOnDestroy.GetComponent<PhotonView>())
        {
            PhotonView photonView = GetComponent<PhotonView>();
            if (photonView)
            {
                if (photonView.IsMine)
                {
                    // An owned view spawns a player-owned object; a view with no owner spawns a
                    // scene object instead.
                    if (photonView.Owner != null)
                    {
                        GGWPUNUtility.PUNInstantiate(
                            PrefabToSpawnOnDestroy,
                            spawnPosition, 
                            spawnRotation);
                    }
                    else
                    {
                        GGWPUNUtility.PUNInstantiateSceneObject(
                            PrefabToSpawnOnDestroy,
                            spawnPosition,
                            spawnRotation);
                    }
                }
            }
            else
            {
                // With no view on this object, only the master client spawns, so a networked
                // prefab appears once per destroy.
                if (GGWPUNRoomManager.IsMasterClient)
                {
                    GGWPUNUtility.PUNInstantiateSceneObject(
                        PrefabToSpawnOnDestroy,
                        spawnPosition,
                        spawnRotation);
                }
            }
        }
        else
        {
            Instantiate(PrefabToSpawnOnDestroy, spawnPosition, spawnRotation);
        }
    }

    void OnApplicationQuit()
    {
        _quitting = true;
    }
}

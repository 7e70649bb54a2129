/*
 * Spawns debris on death. A random number of prefab copies is instantiated inactive ahead of time.
 * On spawn they are scattered inside an area around a transform, rotated, activated and pushed
 * outward with impulses. Pieces are created only once per description, so later spawns reposition
 * and push the same objects again.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DeathObjectDescription
{
    [SerializeField]
    public GameObject ObjectToSpawn = null;
    [SerializeField]
    public bool RandomRotation = true;
    [SerializeField]
    public int MinimumAmount = 1;
    [SerializeField]
    public int MaximumAmount = 5;
    [SerializeField]
    public float TransferVelocityMultipier = 1f;
    [SerializeField]
    public float ForceAwayFromCenterToApply = 2f;
    [SerializeField]
    public Bounds SpawnArea = new Bounds(Vector3.zero, Vector3.one * 1f);

    private List<GameObject> _pregeneratedPieces = new();

    public void PregeneratePieces()
    {
        // Once filled, the list is never regenerated, which keeps the piece count fixed for this
        // description.
        if (_pregeneratedPieces.Count > 0)
            return;

        // The int overload of Random.Range excludes its upper bound, hence the +1. The defaults
        // give 1 to 5 pieces inclusive.
        int amount = UnityEngine.Random.Range(MinimumAmount, MaximumAmount + 1);
        for (int i = 0; i < amount; i++)
        {
            GameObject newPiece = GameObject.Instantiate(ObjectToSpawn);
            newPiece.SetActive(false);
            _pregeneratedPieces.Add(newPiece);
        }
    }

    public void SpawnObjects(Transform transform, Vector2 baseVelocity, float explosionPower)
    {
        if (!ObjectToSpawn)
            return;

        PregeneratePieces();

        foreach (GameObject piece in _pregeneratedPieces)
        {
            // The offset is drawn uniformly over SpawnArea's x and y extents. The default unit box
            // centred on zero gives offsets from -0.5 to 0.5.
            Vector2 position = (Vector2)transform.position + RandomPointInBounds();
            piece.transform.position = position;
            if (RandomRotation)
            {
                // Both bounds are ints, so this draws whole degrees from 0 to 359.
                piece.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
            }
            else
            {
                piece.transform.rotation = piece.transform.rotation * transform.rotation;
            }
            Rigidbody2D pieceRgbd = piece.GetComponent<Rigidbody2D>();
            piece.SetActive(true);

            if (pieceRgbd && !pieceRgbd.isKinematic)
            {
                Vector2 vForce = baseVelocity * TransferVelocityMultipier;
                // The outward push follows the piece's offset from the centre and grows with
                // explosionPower. An offset of exactly zero normalises to zero and adds no outward
                // force.
                vForce += (ForceAwayFromCenterToApply + explosionPower) * (position - (Vector2)transform.position).normalized;
                pieceRgbd.AddForce(vForce, ForceMode2D.Impulse);
            }

            if (piece.GetComponent<AbstractObjectPool>())
            {
                // Pooled pieces register themselves each time they are spawned here.
                piece.GetComponent<AbstractObjectPool>().RegisterObject();
            }
        }
    }

    private Vector2 RandomPointInBounds()
    {
        return new Vector2(
            UnityEngine.Random.Range(SpawnArea.min.x, SpawnArea.max.x),
            UnityEngine.Random.Range(SpawnArea.min.y, SpawnArea.max.y)
        );
    }
}

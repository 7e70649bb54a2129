/*
 * Serializable lists of weighted objects; GetWeightedObject picks one at random in proportion to
 * its weight. The subclasses turn that pick into a decal sprite renderer or a pooled or newly
 * instantiated prefab, and the audio clip subclass throws instead. Entries that are null, have no
 * object or have a weight of zero or below are never picked.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WeightedAudioclipCollection : WeightedObjectCollection<AudioClip>
{
    public void PlayWeightedClip(Vector2 pos, AudioSettings settings, AudioSource source = null)
    {
        // Throws on every call.
        throw new System.NotImplementedException("Weighted Audio Clip collections are deprecated");
    }
}

[System.Serializable]
public class WeightedDecalCollection : WeightedObjectCollection<Sprite>
{
    public SpriteRenderer SpawnDecal(Vector2 position, Quaternion rotation, Vector2 size,Color color)
    {
        Sprite sprite = GetWeightedObject();
        if (sprite)
        {
            // The decal goes on the "Decal" sorting layer, is visible only inside sprite masks,
            // and gets a DecalPool component.
            SpriteRenderer renderer=new GameObject("Decal-"+sprite.name).AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.color = color;
            renderer.sortingLayerName = "Decal";
            renderer.transform.position = position;
            renderer.transform.rotation = rotation;
            renderer.transform.localScale = size;
            renderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            
            renderer.gameObject.AddComponent<DecalPool>();
            return renderer;
        }
        return null;
    }
}

[System.Serializable]
public class WeightedGameObjectCollection : WeightedObjectCollection<GameObject>
{
    public GameObject SpawnWeightedObject(Vector2 position, Quaternion rotation, Vector2 scale,Transform parent=null)
    {
        GameObject prefab = GetWeightedObject();
        if (prefab)
        {
            // VFXPool is tried first, and the prefab is instantiated directly only when the pool
            // returns null. Both paths combine the given rotation with the prefab's own rotation,
            // and the direct path scales the instance's X and Y by scale.
            var instance = VFXPool.Instantiate(prefab, position, rotation*prefab.transform.rotation, scale, parent);	
            if (instance==null)
            {
                instance = Object.Instantiate(prefab,position, rotation*prefab.transform.rotation, parent);
                if (instance)
                {
                    Transform transform = instance.transform;
                    transform.localScale = transform.localScale * scale;
                }
            }
            return instance;
        }
        return null;
    }
    public void PregenerateVFX(int pregenPoolSize)
    {
        for (var i = 0; i < WeightedObjects.Count; i++)
        {
            // Each listed prefab gets pregenPoolSize pooled instances.
            VFXPool.Pregenerate(WeightedObjects[i].Object, pregenPoolSize);
        }
    }
}

[System.Serializable]
public class WeightedObjectCollection<T> where T : Object
{
    [System.Serializable]
    public class WeightedObject
    {
        public T Object;
        public float weight = 1f;
    }

    public List<WeightedObject> WeightedObjects = new List<WeightedObject>();

    /// <summary>
    ///     Get the weighted object
    /// </summary>
    /// <returns>the weighted object</returns>
    public T GetWeightedObject()
    {
        // Picks in one pass: each valid entry replaces the current choice when a roll in [0,
        // running total + its weight] lands above the running total, which happens with a chance
        // of weight divided by the new total. With weights 1 and 3, the first is taken almost
        // surely, and then the second replaces it with a chance of 3/4. An empty list returns
        // null.
        var curweight = 0f;
        T chosenObj = null;
        foreach (var weightedObject in WeightedObjects)
        {
            if (weightedObject == null || weightedObject.Object == null) continue;
            if (weightedObject.weight <= 0f) continue;
            var rand = Random.Range(0f, curweight + weightedObject.weight);
            if (rand > curweight)
                chosenObj = weightedObject.Object;
            curweight += weightedObject.weight;
        }

        return chosenObj;
    }
}

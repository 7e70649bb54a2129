/*
 * Each time the object is enabled, picks a random sprite from the list for its Image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class RandomSpriteSelector : MonoBehaviour
{
    [SerializeField]
    private List<Sprite> _sprites = new List<Sprite>();

    private void OnEnable()
    {
        if(_sprites.Count == 0)
        {
            return;
        }
        Image image = GetComponent<Image>();

        // The integer Random.Range excludes its upper bound, so the index lies in 0..Count-1. An
        // empty list leaves the sprite unchanged.
        int selector = Random.Range(0, _sprites.Count);
        image.sprite = _sprites[selector];
    }
}

/*
 * When this object's Checkpoint invokes its own activation delegate, replaces the SpriteRenderer's
 * sprite and tint with the activated sprite and colour.
 */
using UnityEngine;

[RequireComponent(typeof(Checkpoint))]
[RequireComponent(typeof(SpriteRenderer))]
public class CheckpointSpriteSwap : MonoBehaviour
{
    public Sprite ActivatedCheckpointSprite;

    public Color ActivatedCheckpointColor = Color.green;

    void Awake()
    {
        GetComponent<Checkpoint>().OnActivatedCheckpoint += (int id) =>
        {
            GetComponent<SpriteRenderer>().sprite = ActivatedCheckpointSprite;
            GetComponent<SpriteRenderer>().color = ActivatedCheckpointColor;
        };
    }
}

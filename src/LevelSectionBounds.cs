/*
 * Stores a box relative to its own transform, so the area moves with the object. Every instance
 * adds itself to a static list in Awake and removes itself in OnDestroy. GetBounds searches that
 * list to find the section that holds a point.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSectionBounds : MonoBehaviour
{
    private static List<LevelSectionBounds> _levelSectionBounds = new List<LevelSectionBounds>();

    [SerializeField][HideInInspector]
    public Bounds _bounds = new Bounds(Vector3.zero, new Vector3(5.0f, 5.0f, 5.0f));
    /// <summary>
    /// The getter returns the box in world space, and the setter stores it as an offset from the
    /// transform.
    /// </summary>
    public Bounds Bounds { get { 
            return new Bounds(_bounds.center + transform.position, _bounds.size); 
        } 
        set { 
            _bounds = value;
            _bounds.center -= this.transform.position;
        } 
    }

    public bool Contains(Vector2 position)
    {
        // The Vector2 conversion drops z, so the box is centred at z = 0. For example, a centre of
        // (0,0,0) and a size of 5 at transform (10,0) cover x from 7.5 to 12.5.
        Vector2 center = _bounds.center + transform.position;
        Bounds bounds = new Bounds(center, _bounds.size);
        return bounds.Contains(position);
    }

    public bool GetAllEntitiesInBounds(EntityTeam entityTeamMask, ref List<CoreEntity> coreEntities)
    {
        // The list is cleared first, and the return value says whether any entity was found.
        coreEntities.Clear();
        foreach (var item in CoreEntity.All)
        {
            // CoreEntity.All is grouped by team, and only groups whose team passes the mask check
            // are scanned.
            if (Bitmask.CompareBitmask(item.Key, entityTeamMask))
            {
                foreach (var entity in item.Value)
                {
                    if (Contains(entity.transform.position))
                    {
                        coreEntities.Add(entity);
                    }
                }
            }
        }
        return coreEntities.Count > 0;
    }

    private void Awake()
    {
        _levelSectionBounds.Add(this);
    }

    private void OnDestroy()
    {
        _levelSectionBounds.Remove(this);
    }

    /// <summary>
    /// Returns the first section, in the order they were registered, that holds the point, or null
    /// if none does.
    /// </summary>
    public static LevelSectionBounds GetBounds(Vector2 position)
    {
        foreach (var bounds in _levelSectionBounds)
        {
            if (bounds.Contains(position))
            {
                return bounds;
            }
        }

        return null;
    }
}

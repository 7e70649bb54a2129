using System;
using System.Collections.Generic;

/// <summary>
/// The set of string tags an entity carries. An empty or missing tag set to look for matches
/// anything.
/// </summary>
[Serializable]
public class EntityTag
{
    public List<string> Tags = new List<string>();

    public void AddTag(string tag)
    {
        if (!Tags.Contains(tag))
        {
            Tags.Add(tag);
        }
    }

    public void AddTag(EntityTag entityTag)
    {
        if (entityTag == null)
            return;
        foreach (string tag in entityTag.Tags)
        {
            AddTag(tag);
        }
    }

    public void RemoveTag(string tag)
    {
        Tags.Remove(tag);
    }

    public void RemoveTag(EntityTag entityTag)
    {
        if (entityTag == null)
            return;
        foreach (string tag in entityTag.Tags)
        {
            RemoveTag(tag);
        }
    }

    public bool HasTag(string tag)
    {
        return Tags.Contains(tag);
    }

    /// <summary>
    /// With requireAll every tag of the other set must be carried, otherwise one is enough.
    /// </summary>
    public bool HasTag(EntityTag entityTag, bool requireAll = false)
    {
        if (entityTag == null || entityTag.Tags.Count == 0)
            return true;
        foreach (string tag in entityTag.Tags)
        {
            if (HasTag(tag) != requireAll)
                return !requireAll;
        }
        return requireAll;
    }
}

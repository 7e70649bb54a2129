using System;
using System.Collections.Generic;

/// <summary>
/// Filters on the tags of a source, target and context entity. Every filter must pass; with no
/// filters everything passes.
/// </summary>
[Serializable]
public class TagBasedFilter
{
    [Serializable]
    public class TagFilter
    {
        public TagTarget Target;
        public TagFilterSetting Setting;
        public EntityTag Tag = new EntityTag();
    }

    public List<TagFilter> Filters = new List<TagFilter>();

    public bool ApplyFilters(EntityTag source, EntityTag target, EntityTag context)
    {
        foreach (TagFilter filter in Filters)
        {
            EntityTag checkedTag = filter.Target == TagTarget.Source ? source : filter.Target == TagTarget.Target ? target : context;
            bool hasOne = checkedTag != null && filter.Tag.Tags.Exists(checkedTag.HasTag);
            if (hasOne != (filter.Setting == TagFilterSetting.MustHaveOne))
                return false;
        }
        return true;
    }
}

/*
 * Defines the serialized voice-line data and a generic asset registry. VoiceLine holds an FMOD
 * event reference, trigger events as flags, weighting and timing settings, and key groups.
 * HasValidKeyGroup caches the groups whose tag filters pass, and GetKey then draws a prefixed,
 * numbered key from that cache. VoiceLineKeyGroup gives an inclusive number range with a tag
 * filter, VoiceLineFilter compares tags, weapon hashes and teams, and AbstractReferenceManager
 * loads one ScriptableObject list from Resources on first use and indexes into it.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Object = System.Object;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;

using FMODUnity;

[System.Serializable]
public class VoiceLine 
{
    /// <summary>
    /// Clip is the older string path; the EventRef attribute migrates it into ClipReference.
    /// </summary>
    [EventRef(MigrateTo = nameof(ClipReference))]
    public string Clip = null;
    public EventReference ClipReference;
    public bool IgnoreWaitTime;
    public VoiceEvents OnEvents;
    private List<int> _selectedEvents;

    public VoiceLine()
    {
        Clip = null;
    }

    /// <summary>
    /// Splits OnEvents into its individual flag values and caches them. An empty cache is rebuilt
    /// on every read, but later changes to OnEvents are not seen once the cache is filled. Example:
    /// Kill | Death yields both values. If VoiceEvents has a zero-valued member, HasFlag reports it
    /// for every line.
    /// </summary>
    public List<int> SelectedEvents
    {
        get
        {
            if(_selectedEvents == null || _selectedEvents.Count == 0)
            {
                var values = System.Enum.GetValues(typeof(VoiceEvents));
                _selectedEvents = new List<int>(values.Length);
                foreach (VoiceEvents enumValue in values)
                {
                    if(OnEvents.HasFlag(enumValue))
                    {
                        _selectedEvents.Add((int) enumValue);
                    }
                }
            }
            return _selectedEvents;
        }
    }
    public List<VoiceLineKeyGroup> KeyGroupList = new List<VoiceLineKeyGroup>();
    public float WaitTimeAfterEffect = 2.0f;
    public float Weight = 1f;
    [Range(0f, 1f)]
    public float Chance = 0.1f;
    /// <summary>
    /// When a forced call reaches this line, the chance roll is skipped.
    /// </summary>
    public bool ForceOverridesChance = true;
    public bool Networked = true;
    /// <summary>
    /// Every key is this prefix followed by a number from a key group.
    /// </summary>
    public string Prefix = "Vox_";

    /// <summary>
    /// FillValidKeyGroups fills this list and GetKey reads it, so HasValidKeyGroup must run with
    /// the current tags before GetKey.
    /// </summary>
    private List<VoiceLineKeyGroup> _validVoiceLineKeyGroups = new List<VoiceLineKeyGroup>();
    /// <summary>
    /// Starts at a random valid group and walks forward, wrapping around, past groups with the
    /// previous id. Example: with ids [1,2], previous id 1 and a start at index 0, it moves to id 2
    /// and returns Prefix plus a number from that group. If every group has id 1, the walk returns
    /// to its start and gives -1 and an empty key.
    /// </summary>
    public string GetKey(int prevKeyGroupID, out int keyGroupId)
    {
        if (_validVoiceLineKeyGroups.Count == 0)
        {
            Debug.LogWarning("We tried to get a key on a non-validated/invalid voice line, this should never happen");
        }
        int chosenIndex = UnityEngine.Random.Range(0, _validVoiceLineKeyGroups.Count);
        int lastIndex = chosenIndex;
        while(_validVoiceLineKeyGroups[chosenIndex].KeyGroupID == prevKeyGroupID)
        {
            chosenIndex++;
            if(_validVoiceLineKeyGroups.Count <= chosenIndex)
            {
                chosenIndex = 0;
            }
            if(lastIndex == chosenIndex)
            {
                keyGroupId = -1;
                return "";
            }
        }

        keyGroupId = _validVoiceLineKeyGroups[chosenIndex].KeyGroupID;

        return Prefix + _validVoiceLineKeyGroups[chosenIndex].GetRandomKeyId();
    }

    public List<VoiceLineKeyGroup> FillValidKeyGroups(
        EntityTag sourceTag, EntityTag targetTag, EntityTag contextTag)
    {
        _validVoiceLineKeyGroups.Clear();
        foreach (var keyGroup in KeyGroupList)
        {
            if(keyGroup.ApplyFilters(sourceTag, targetTag, contextTag))
            {
                _validVoiceLineKeyGroups.Add(keyGroup);
            }
        }

        return _validVoiceLineKeyGroups;
    }
    public bool HasValidKeyGroup(EntityTag sourceTag, EntityTag targetTag, EntityTag contextTag)
    {
        return FillValidKeyGroups(sourceTag, targetTag, contextTag).Count > 0;
    }
}

[System.Serializable]
public class VoiceLineKeyGroup
{
    public int KeyGroupID;
    public int StartNumber;

    public int GetRandomKeyId()
    {
        // The int overload excludes its maximum, so the +1 makes EndNumber inclusive: 10 to 15 can
        // yield 15.
        return UnityEngine.Random.Range(StartNumber, EndNumber + 1);
    }
    public string KeyGroupName = "KeyGroup";
    public TagBasedFilter Filter = new TagBasedFilter();
    [Tooltip("Inclusive")]
    public int EndNumber = -1;
    public bool ApplyFilters(EntityTag source, EntityTag target, EntityTag context)
    {
        return Filter.ApplyFilters(source, target, context);
    }
}

public struct VoiceLineFilter
{
    public EntityTag Tag;
    public int WeaponHash;
    public int Team;

    public VoiceLineFilter(EntityTag tag, int weapon, int team)
    {
        Tag = tag;
        WeaponHash = weapon;
        Team = team;
    }

    /// <summary>
    /// Checks the tag and the weapon only; the team is tested separately through FilterTeam.
    /// </summary>
    public bool FilterResult(VoiceLineFilter other)
    {
        if (!FilterTag(other.Tag))
            return false;
        
        if (!FilterWeapon(other.WeaponHash))
            return false;

        return true;
    }

    /// <summary>
    /// A null or empty tag matches everything. Otherwise any tag shared with this filter is enough.
    /// </summary>
    public bool FilterTag( EntityTag tag)
    {
        if (tag == null)
            return true;

        if (tag is {Tags: {Count: <= 0}})
            return true;

        foreach (var tag1 in tag.Tags)
        {
            if(Tag.Tags.Contains(tag1))
                return true;
        }

        return false;
    }
    public bool FilterWeapon( int weaponHash)
    {
        // A negative hash acts as a wildcard.
        if (weaponHash < 0)
            return true;

        return (WeaponHash == weaponHash);
    }

    public bool FilterTeam(int team)
    {
        // A team of zero or less matches any team.
        if (team <= 0)
            return true;

        return (Team == team);
    }
}

public abstract class ReferenceManager : ScriptableObject
{
    public virtual int Count()
    {
        return 0;
    }
}

public abstract class AbstractReferenceManager<T, W> : ReferenceManager
where T : UnityEngine.Object
where W : AbstractReferenceManager<T, W>
{
    public static AbstractReferenceManager<T, W> _instance;
    [SerializeField] protected List<T> _collection = new List<T>();
    public static AbstractReferenceManager<T, W> Initialize()
    {
        if (_instance == null)
        {
            // Through reflection, W must declare a public static GetAssetName that returns the
            // Resources path. The load is retried on each call while nothing has been loaded.
            _instance = Resources.Load<AbstractReferenceManager<T, W>>((string) typeof(W).GetMethod("GetAssetName").Invoke(null, new object[] {}));
        }
    
        return _instance;
    }

    public static List<T> All
    {
        get
        {
            var instance = Initialize();
            // Null when no asset has been loaded.
            return instance?._collection;
        }
    }

    public override int Count()
    {
        return _collection.Count;
    }

    /// <summary>
    /// Returns null for any index outside the collection instead of throwing.
    /// </summary>
    protected T GetAtIndex_internal(int index)
    {
        if (index < 0 || index >= _collection.Count)
        {
            return null;
        }
        return _collection[index];
    }
    
    public static T GetAtIndex(int index)
    {
        var instance = Initialize();
        if (instance is null) return null;
        return instance.GetAtIndex_internal(index);
    }
    
    /// <summary>
    /// Returns -1 when the value is not in the collection.
    /// </summary>
    protected int GetIndexOf_Internal(T value)
    {
        if (_collection.Contains(value))
        {
            return _collection.IndexOf(value);
        }
        return -1;
    }
    
    public static int GetIndexOf(T value)
    {
        var instance = Initialize();
        if (!instance) return -1;
        return _instance.GetIndexOf_Internal(value);
    }
}

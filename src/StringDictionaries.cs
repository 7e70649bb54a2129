using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Concrete non-generic subclasses are needed for Unity to serialize these dictionaries.
/// </summary>
[Serializable]
public class StringIntDictionary : SerializableDictionary<string,int> {}

[Serializable]
public class StringBoolDictionary : SerializableDictionary<string, bool> {}

[Serializable]
public class GameObjectFloatDictionary : SerializableDictionary<GameObject, float> {}

[Serializable]
public class HashAnimationClipDictionary : SerializableDictionary<int, AnimationClip> {}

[Serializable]
public class EdgeTypeWeightDictionary : SerializableDictionary<EdgeType, float>
{
    /// <summary>
    /// Sets every EdgeType to weight 1, overwriting any weights already present.
    /// </summary>
    public void Fill() 
    {
        foreach (var value in Enum.GetValues(typeof(EdgeType)))
        {
            this[(EdgeType)value] = 1.0f;
        }
    }
    
    /// <summary>
    /// A key that is missing, or whose weight is zero or negative, means the edge type is not
    /// usable.
    /// </summary>
    public bool CanUse(EdgeType edgetype) => ContainsKey(edgetype) && this[edgetype] > 0;
}

[Serializable]
public class NameTransformDictionary : SerializableDictionary<string, Transform> {}

[Serializable]
public class WeaponCategoryFloatDictionary : SerializableDictionary<WeaponCategory, float> {}

[Serializable]
public class HatDescFloatDictionary : SerializableDictionary<HatDescription, float> {}

[Serializable]
public class ClanFloatDictionary : SerializableDictionary<CharacterClanId, float> {}

[Serializable]
public class LevelDescriptionIntDictionary : SerializableDictionary<LevelDescription, int> {}

[Serializable]
public class IntHashAssetReferenceDictionary : SerializableDictionary<int, AssetReference> {}

/// Serializable class for Dictionary that has an Enum as its Key, this always needs to be overriden to work with a specific enum.
/// This should always over ride the "New" function and fill the dictionary with the enum combvinations.
/// this ensures it will not be devoid of keys at run-time in a build.
/// something like:
/// public class ExampleDictionary : SerializableEnumDictionary<ExampleType, bool>
/// {
///     public static new ExampleDictionary New()
///     {
///         var dictionary = Activator.CreateInstance<ExampleDictionary>();
///
///         foreach(var value in Enum.GetValues(typeof(ExampleType)))
///             dictionary.Add((ExampleType)value, false);
///
///         return dictionary;
///     }
/// }
///
/// see {EnumDictionaries.cs}, {SkinAttachmentSets.cs} and its children for examples.
public class SerializableEnumDictionary<K, V> : Dictionary<K, V>, ISerializationCallbackReceiver where K : Enum
{
	/// <summary>
	/// Same parallel-array storage as SerializableDictionary, but restricted to enum keys.
	/// </summary>
	[SerializeField]
	private K[] keys;

	[SerializeField]
	private V[] values;
	/// method to create the dictionary, it places the enum combinations into the dictionary with the default value of 'V'.
	/// when the enum changes; we can place the call this function again. to regenerate the dictionary with the Enum values in mind.
	/// and write the data in the writer into the json to include them.
	/// use this when you need a serialized enum dictionary, for ease of use.
	public static T New<T>() where T : SerializableEnumDictionary<K, V>, new()
	{
		// The constraint K : Enum already guarantees this, so the check cannot fail for any K that
		// compiles.
		if (!typeof(K).IsEnum)
		{
			Debug.LogWarning(typeof(K) + " is not an enum");
			return null;
		}

		T dictionary = Activator.CreateInstance<T>();

		// Add throws on duplicate keys, so an enum with two names sharing one value makes this
		// throw.
		foreach (K value in Enum.GetValues(typeof(K)))
			dictionary.Add(value, default);

		return dictionary;
	}

	/// <summary>
	/// same as above but adds a default value, this will overwrite any serialized values when creating a new dictionary.
	/// </summary>
	public static T New<T>(V defaultValue) where T : SerializableEnumDictionary<K, V>, new()
	{
		if (!typeof(K).IsEnum)
		{
			Debug.LogWarning(typeof(K) + " is not an enum");
			return null;
		}

		T dictionary = Activator.CreateInstance<T>();

		// Every enum value gets defaultValue, so any serialized values are ignored on the new
		// instance.
		foreach (K value in Enum.GetValues(typeof(K)))
			dictionary.Add(value, defaultValue);

		return dictionary;
	}

	/// <summary>
	/// Called after deserialization to inflate our serilalization container back into a dictionary
	/// </summary>
	public void OnAfterDeserialize()
	{
        if (keys == null || values == null)
            return;
        
		int length = keys.Length;
		
		// Stored keys that the current enum no longer defines are dropped during loading.
		for (int i = 0; i < length; ++i)
            if (Enum.IsDefined(typeof(K), keys[i]))
			    this[keys[i]] = values[i];
        
        // Ensure every value of the enum is in the dictionary. Prevents issues with headless builds being missing enums.
        foreach (K value in Enum.GetValues(typeof(K)))
        {
            if (!ContainsKey(value))
                Add(value, default);
        }

		keys = null;
		values = null;
	}

	/// <summary>
	/// Called before serialization to flatten our dictionary object into its container for serialization
	/// </summary>
	public void OnBeforeSerialize()
	{
		int count = this.Count;
		keys = new K[count];
		values = new V[count];
		int i = 0;
		
		foreach (KeyValuePair<K, V> kv in this)
		{
			keys[i] = kv.Key;
			values[i] = kv.Value;
			i++;
		}
	}
}

/// <summary>
/// Concrete enum dictionaries; every value of their enum is present as a key after deserialization.
/// </summary>
[Serializable]
public class DamageTypeModifierDictionary : SerializableEnumDictionary<EDamageType, float> {}

[Serializable]
public class DamageTypeEffectDictionary : SerializableEnumDictionary<EDamageType, DamageTypeEffect> {}

[Serializable]
public class ClanSkinDictionary : SerializableEnumDictionary<CharacterClanId, SkinSet> {}

[Serializable]
public class CharacterClassDictionary : SerializableEnumDictionary<CharacterClassId, CharacterClass> {}

[Serializable]
public class DifficultyMultiplierDictionary : SerializableEnumDictionary<Difficulty_Internal, float> {}

[Serializable]
public class CharacterClanDescriptionDictionary : SerializableEnumDictionary<CharacterClanId, ClanDescription> {}

[Serializable]
public class CharacterClassBoolDictionary : SerializableEnumDictionary<CharacterClassId, bool> {}

[Serializable]
public class WeaponUIDamagetypeSpriteDictionary : SerializableEnumDictionary<WeaponUIDamagetype, Sprite> {}

[Serializable]
public class DifficultyLocalizedStringDictionary : SerializableEnumDictionary<Difficulty, I2.Loc.LocalizedString> {}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple serializable dictionary class that implements ISerializationCallbackReceiver which is used to serialize and
/// deserialize dictionaries of any size.
/// </summary> 
public abstract class SerializableDictionary<K,V> : Dictionary<K,V>, ISerializationCallbackReceiver
{
	/// <summary>
	/// Keys and values are stored as parallel arrays because Unity cannot serialize a Dictionary
	/// directly.
	/// </summary>
	[SerializeField]
	private K[] keys;

	[SerializeField]
	private V[] values;

	/// <summary>
	/// Called before serialization to flatten our dictionary object into its container for serialization
	/// </summary>
	public void OnBeforeSerialize()
	{
		// The arrays are rebuilt on every serialize, so their order follows the dictionary's
		// enumeration order.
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

	/// <summary>
	/// Called after deserialization to inflate our serilalization container back into a dictionary
	/// </summary>
	public void OnAfterDeserialize()
	{
        // If data was never serialized, the current contents are kept as they are.
        if (keys == null || values == null)
            return;
        
		int lengthKey = keys.Length;

		// Clears only when the stored data has fewer keys than the dictionary holds; otherwise
		// entries are overwritten by key and any extra keys survive.
		if (lengthKey < this.Count)
			this.Clear();

		// Assumes values is at least as long as keys. A duplicate key keeps the later value.
		for (int i = 0; i < lengthKey; ++i)
            if (keys[i] != null)
			    this[keys[i]] = values[i];
            else 
            {
                Debug.LogWarning("SerializableDictionary::OnAfterDeserialize - Key in serializable dictionary was null!");
            }
        // The arrays are released after loading; they are filled again on the next serialize.
        keys = null;
        values = null;
    }

    /// <summary>
    /// Allows us to supply a generic type that must be a subclass of SerializableDictionary and must include
    /// a default constructor. Bascially this means that our object wrapper has an empty default constructor so that when
    /// Unity deserializes the wrapper it doesn't have to know anything about the type contained within.
    /// </summary>
    public static T New<T>() where T : SerializableDictionary<K, V>, new()
    {
        return new T();
    }
}

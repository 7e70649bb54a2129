/*
 * Gives static access to a list of hat descriptions kept on an Addressables asset. Initialize
 * loads and instantiates the asset once and caches it, and every static accessor goes through it,
 * returning null when loading yields nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;


[CreateAssetMenu(fileName = "PUNHatReferenceManager", menuName = "Custom/PUNHatReferenceManager asset")]
public class PUNHatReferenceManager : ScriptableObject
{
    [SerializeField]
	protected List<HatDescription> _collection = new List<HatDescription>();

	protected static PUNHatReferenceManager _instance;

    /// <summary>
    /// Returns all hat decsriptions, via asset reference backup (Addressables)
    /// </summary>
	public static List<HatDescription> All
	{
		get
		{
			return Initialize()?._collection;
		}
	}

    public static PUNHatReferenceManager Initialize()
    {
		if (_instance == null)
		{
			_instance = AddressableUtility.InstantiateForceLoad<PUNHatReferenceManager>(ManagerReferences.HatReferenceManagerAssetReference);

		}

		return _instance;
	}

	/// <summary>
	/// Returns an empty string for an index outside the list.
	/// </summary>
	public static string GetSkinForHatIndex(int index)
	{
		HatDescription hat = GetAtIndex(index);

		if (hat != null)
			return hat.SkinName;

		return "";
	}

	public int Count()
	{
		return _collection.Count;
	}

	/// <summary>
	/// Indices below zero or past the end return null instead of throwing.
	/// </summary>
	protected HatDescription GetAtIndex_internal(int index)
	{
		if (index < 0 || index >= _collection.Count)
		{
			return null;
		}

		return _collection[index];
	}

	public static HatDescription GetAtIndex(int index)
	{
		return Initialize()?.GetAtIndex_internal(index);
	}
}

/*
 * Lazily loads one shared asset that maps integer hashes to animation clips, and converts in both
 * directions through it so a clip can be referred to by a number.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "PUNAnimationReferences", menuName = "Custom/PUNAnimationReferences asset")]
public class GGWPUNAnimationReferenceManager : ScriptableObject
{
	private static GGWPUNAnimationReferenceManager _instance;
	public static GGWPUNAnimationReferenceManager Initialize()
	{
		if(_instance == null)
		{
			_instance = AddressableUtility.InstantiateForceLoad<GGWPUNAnimationReferenceManager>(ManagerReferences.AnimationReferenceManagerReference);
		}

		return _instance;
	}

	public static AnimationClip ToClip(int hash)
	{
		return Initialize()?.ToClip_Internal(hash);
	}

	[SerializeField]
	protected HashAnimationClipDictionary _hashedAnimationClips = new HashAnimationClipDictionary();

	private AnimationClip ToClip_Internal(int hash)
	{
		// A missing hash leaves clip null, which is logged and returned to the caller.
		_hashedAnimationClips.TryGetValue(hash, out var clip);

		if(!clip)
		{
			Debug.LogError("Animation reference manager :: We failed to retrieve a clip for " + hash);
		}

		return clip;
	}

	public static int ToHash(AnimationClip clip)
	{
		return Initialize() ? _instance.ToHash_Internal(clip) : 0;
	}

	private int ToHash_Internal(AnimationClip clip)
	{
		// The reverse lookup scans the table linearly; the first matching entry wins, and 0 is
		// returned when none matches or the asset is not loaded.
		foreach (KeyValuePair<int,AnimationClip> dictClips in _hashedAnimationClips)
		{
			if(dictClips.Value == clip)
			{
				return dictClips.Key;
			}
		}

		Debug.LogError("Animation reference manager :: We failed to retrieve a hash for " + clip);
		return 0;
	}
}

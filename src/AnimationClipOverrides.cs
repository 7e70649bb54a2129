/*
 * Holds pairs of original and replacement animation clips that can be looked up by the original
 * clip's name; reads take the first matching pair, and writes swap only that pair's replacement.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
{
	public AnimationClip this[string name]
	{
		get
		{
			// First throws InvalidOperationException when no original clip has this name.
			return this.First((KeyValuePair<AnimationClip, AnimationClip> x) => x.Key.name.Equals(name)).Value;
		}
		set
		{
			int index = FindIndex((KeyValuePair<AnimationClip, AnimationClip> x) => x.Key.name.Equals(name));
			// An unknown name is ignored, so setting never adds a pair.
			if (index != -1)
			{
				base[index] = new KeyValuePair<AnimationClip, AnimationClip>(base[index].Key, value);
			}
		}
	}

	public AnimationClipOverrides(int capacity)
		: base(capacity)
	{
	}
}

/*
 * Hands out death clips in round-robin order. The rotation position is kept in a static dictionary
 * keyed by PoolID, so every pool with the same PoolID advances one shared counter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SharedAnimationPool : MonoBehaviour
{
    public List<AnimationClip> DeathAnimations = new List<AnimationClip>();
    public string PoolID = "";

    public static Dictionary<string, int> DeathAnimationIndex = new Dictionary<string, int>();

    public AnimationClip GetNextDeathAnimation(out int index)
    {
        // An empty list returns null with index -1 and leaves the dictionary untouched.
        if (DeathAnimations.Count <= 0)
        {
            index = -1;
            return null;
        }

        index = 0;
        if (DeathAnimationIndex.ContainsKey(PoolID))
        {
            // The first call for an ID gives 0. After that the index advances and wraps: with 3
            // clips and a stored 2, the next index is (2 + 1) % 3 = 0.
            index = (DeathAnimationIndex[PoolID] + 1) % DeathAnimations.Count;
        }

        DeathAnimationIndex[PoolID] = index;
        return DeathAnimations[index];
    }
}

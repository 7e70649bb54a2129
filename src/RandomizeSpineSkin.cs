/*
 * On each enable, applies a uniformly random entry of Skins to the skeleton and resets slots to
 * the setup pose; Skins must hold at least one name.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
[RequireComponent(typeof(ISkeletonComponent))]
public class RandomizeSpineSkin : MonoBehaviour
{
    [SpineSkin(defaultAsEmptyString = true)]
    public List<string> Skins = new List<string>();

    private void OnEnable()
    {
        string skinName = Skins[Random.Range(0, Skins.Count)];
        GetComponent<ISkeletonComponent>().Skeleton.SetSkin(skinName);
        GetComponent<ISkeletonComponent>().Skeleton.SetSlotsToSetupPose();
    }
}

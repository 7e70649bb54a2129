/*
 * Stores a serializable choice of Spine skin name: either one base skin, or separate left-facing
 * and right-facing skins that GetSkin picks by facing direction.
 */
using System;
using Spine.Unity;
using UnityEngine;

[Serializable]
public struct FacedSkin
{
	public bool SwapSkinWithFacing;

	[SpineSkin("", "", true, false, false, defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
	[HideInInspectorIf("SwapSkinWithFacing")]
	public string BaseSkin;

	[HideInInspectorIfNot("SwapSkinWithFacing")]
	[SpineSkin("", "", true, false, false, defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
	public string FaceLeftBodySkin;

	[HideInInspectorIfNot("SwapSkinWithFacing")]
	[SpineSkin("", "", true, false, false, defaultAsEmptyString = false, dataField = "LinkedDataAsset", fallbackToTextField = true)]
	public string FaceRightBodySkin;

	public string GetSkin(bool left)
	{
		// With swapping off, the facing argument is ignored and BaseSkin is returned.
		if (!SwapSkinWithFacing)
		{
			return BaseSkin;
		}
		// For example, GetSkin(true) with swapping on returns FaceLeftBodySkin.
		return left ? FaceLeftBodySkin : FaceRightBodySkin;
	}
}

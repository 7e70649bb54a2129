/*
 * Each press spawns another copy of the panel prefab under TargetTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenAdditionalPanelButton : UIButton
{
public TooltipParent PanelPrefab;
public Transform TargetTransform;

public override void OnButtonPress() {
Instantiate( PanelPrefab, TargetTransform );
}
}

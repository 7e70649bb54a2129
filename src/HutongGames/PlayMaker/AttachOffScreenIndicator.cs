/*
 * Spawns an off-screen indicator as a child of the target object and configures it for that
 * target. A prefab without an OffScreenIndicator component is swapped for the global default, and
 * the action finishes in the same frame it enters.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class AttachOffScreenIndicator : FsmStateAction
	{
		public FsmOwnerDefault Target;

		[Header("Prefab")]
		[Tooltip("Uses default indicator when prefab is not valid")]
		public FsmGameObject IndicatorPrefab;

		[Header("Indicator settings")]
		public FsmFloat TimeBeforeVisible;
		public FsmColor IndicatorColour;

		public override void OnEnter()
		{
			base.OnEnter();

			GameObject go = Fsm.GetOwnerDefaultTarget(this.Target);
			GameObject prefab = this.IndicatorPrefab.Value;

			// With no target object, the method returns before spawning anything and before
			// calling Finish.
			if (!go)
				return;

			if (!prefab || !prefab.GetComponent<OffScreenIndicator>())
				prefab = ZENMERENGlobalSettings.DefaultOffScreenIndicator;

			GameObject prefabInstance = GameObject.Instantiate(prefab, go.transform);
			// The component is read from the new instance, which can differ from the prefab
			// checked above when the default was used.
			OffScreenIndicator instanceComp = prefabInstance ? prefabInstance.GetComponent<OffScreenIndicator>() : null;

			if (instanceComp)
			{
				instanceComp.SetTarget(go);
				instanceComp.SetColour(IndicatorColour.Value);
				instanceComp.SetTimeBeforeVisible(TimeBeforeVisible.Value);
			}
			
			Finish();
		}
	}
}

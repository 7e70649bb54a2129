using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Spine.Unity;
using Spine.Unity.Modules;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class SkeletonSetToSetupPose : AbstractEntityAction<AnimationComponent>
    {
        protected override void OnValidatedEnter()
        {
            _component.SkeletonMecanim.skeleton.SetSlotsToSetupPose();
        }

        public override void OnUpdate()
        {
            _component.SkeletonMecanim.skeleton.SetSlotsToSetupPose();
        }
    }
}

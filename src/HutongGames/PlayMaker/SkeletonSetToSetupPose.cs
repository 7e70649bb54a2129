/*
 * Resets the Spine skeleton's slots to their setup pose on entry and on every update while the
 * state is active. It never calls Finish.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Spine.Unity;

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

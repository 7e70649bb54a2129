/*
 * Sets one named music parameter on the audio manager instance to a float value on entry, then
 * finishes.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    public class SetMusicParameter : FsmStateAction
    {
        public FsmString Parameter = "";
        public FsmFloat ParameterValue=0;

        public override void OnEnter()
        {
            base.OnEnter();
            AudioManager.Instance.SetMusicParameter(Parameter.Value, ParameterValue.Value);
            Finish();
        }
    }
}

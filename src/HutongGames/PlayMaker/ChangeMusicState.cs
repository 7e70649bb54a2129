/*
 * Switches the audio manager's music state to the chosen value on entry, passes the override flag
 * through, and finishes in the same frame.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Audio)]
    public class ChangeMusicState : FsmStateAction
    {
        public MusicState NewState=MusicState.Neutral;
        public FsmBool OverrideState = false;

        public override void OnEnter()
        {
            base.OnEnter();
            AudioManager.ChangeMusicState(NewState, OverrideState.Value);
            Finish();
        }
    }
}

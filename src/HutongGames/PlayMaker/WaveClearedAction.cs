/*
 * Watches a Wave and sends EventOnCleared when it reports Cleared. OnEnter sets the wave's
 * EntitiesLeftBeforeClear from LeftBeforeNextWave and checks once. With EveryFrame the action
 * stays running, and OnUpdate sends the event again on every frame the wave is cleared.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class WaveClearedAction : FsmStateAction
    {
        [Tooltip("The wave to checked Cleared on")]
        public FsmObject WaveObject;
        [Tooltip("The event to send when the wave is cleared")]
        public FsmEvent EventOnCleared;
        [Tooltip("The amount of enemies left before clear is called")]
        public int LeftBeforeNextWave = 0;
        [Tooltip("Use this to check every frame instead of just once")]
        public bool EveryFrame = false;

        private Wave _wave;

        public override void OnEnter()
        {
            _wave = WaveObject.Value as Wave;
            // Without a Wave the action returns without finishing, and OnUpdate then does nothing.
            if (_wave == null)
                return;

            _wave.EntitiesLeftBeforeClear = LeftBeforeNextWave;
            if (_wave.Cleared)
                Fsm.Event(EventOnCleared);
            if(!EveryFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            if (_wave == null) return;
            if (_wave.Cleared)
            {
                Fsm.Event(EventOnCleared);
            }
        }
    }
}

/*
 * Adds the entity to, or removes it from, the audio manager's combat tracking, then finishes. When
 * adding an entity that has a voice component, it can also play an alert line, limited by a
 * counter kept on this action.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Audio)]
    public class UpdateCombat : AbstractEntityAction<CoreEntity>
    {
        public FsmBool AddToCombat = true;
        public FsmBool RemoveOnDeath = true;
        public FsmBool OnlyPlayAlertOnce = true;
        
        [Tooltip("Amount of times the sfx is played, negative means infinite")]
        [HideIf("DontShowPlayCount")] public FsmInt PlayCount = -1;

        /// <summary>
        /// Counts the alerts this action instance has played. Nothing here resets it, so it carries
        /// across re-entries of the state.
        /// </summary>
        private int _playCounter = 0;
        
        public bool DontShowPlayCount()
        {
            return OnlyPlayAlertOnce.Value;
        }

        protected override void OnValidatedEnter()
        {
            if (AddToCombat.Value)
            {
                AudioManager.Instance?.AddEntityToCombat(_component, RemoveOnDeath.Value);

                if (_component.HasVoiceComponent)
                {
                    if (OnlyPlayAlertOnce.Value)
                    {
                        // OnlyPlayAlertOnce overwrites PlayCount with 1, so only one alert is
                        // allowed over the action's lifetime.
                        PlayCount.Value = 1;
                    }

                    // A negative PlayCount means no limit. For example, PlayCount 2 allows an
                    // alert while the counter is 0 or 1.
                    if ((_playCounter < PlayCount.Value || PlayCount.Value < 0) && _owner.IsVisible) //Only play if the owner in the camera
                    {
                        _component.VoiceComponent.OnAlertEvent();
                        _playCounter++;
                    }
                }
            }
            else
            {
                AudioManager.Instance?.RemoveFromCombat(_owner);
            }
            
            Finish();
        }
    }
}

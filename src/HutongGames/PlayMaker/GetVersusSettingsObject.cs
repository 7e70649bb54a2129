/*
 * Writes a versus settings object into OUT, taking either the current settings or those stored for
 * the chosen Mode.
 */
namespace HutongGames.PlayMaker
{
    public class GetVersusSettingsObject : FsmStateAction
    {
        public FsmObject OUT;
        public bool UseCurrentSettings = true;
        [HideIf(nameof(ShowWhenCurrentSettingsFalse))]
        public VersusMode Mode = VersusMode.DeathMatch;
        public override void OnEnter()
        {
            base.OnEnter();
            OUT.Value = UseCurrentSettings ? VersusSettingsLibrary.GetCurrentSettings() : VersusSettingsLibrary.GetSettings(Mode);
            Finish();
        }

        /// <summary>
        /// HideIf hides Mode while this returns true, that is, while current settings are used.
        /// </summary>
        public bool ShowWhenCurrentSettingsFalse()
        {
            return UseCurrentSettings;
        }
    }
}

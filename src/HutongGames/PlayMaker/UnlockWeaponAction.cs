/*
 * Unlocks the configured Weapon in the profile through ProfileManager and finishes on entry.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class UnlockWeaponAction : FsmStateAction
    {
        public Weapon Weapon;

        public override void OnEnter()
        {
            base.OnEnter();
            ProfileManager.UnlockWeapon(Weapon);
            Finish();
        }
    }
}

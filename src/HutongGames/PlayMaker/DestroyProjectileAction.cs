namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This action will destroy the <see cref="ProjectileComponent"/> on the get game object
    /// </summary>
    public class DestroyProjectileAction : FsmStateAction
    {
        public override void OnEnter()
        {
            // Does nothing when the owner has no ProjectileComponent, and never calls Finish.
            Owner.GetComponent<ProjectileComponent>()?.DestroyProjectile();
        }
    }
}

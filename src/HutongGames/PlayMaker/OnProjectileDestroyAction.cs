using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker {

    /// <summary>
    /// Subscribes to a projectiles destroy event an fires the "OnDestroy" event when the event is recieved.
    /// </summary>
    [ActionCategory("Projectile")]
	public class OnProjectileDestroyAction : ProjectileAction {
		[ActionSection("Events")]
		public FsmEvent OnDestroy;
		
		/// <summary>
		/// Waits for the destroy callback and does not finish on entry.
		/// </summary>
		protected override void OnValidatedEnter()
		{
			_projectile.OnProjectileDestroy += OnProjectileDestroy;
		}

        private void OnProjectileDestroy(ProjectileComponent projectile) {
			Fsm.Event (OnDestroy);
			Finish ();
		}

		public override void OnExit () {
			base.OnExit ();
			
			// Skips unsubscribing when the projectile object has already been destroyed.
			if(_projectile)
			{
				_projectile.OnProjectileDestroy -= OnProjectileDestroy;
			}
		}
	}
}

/*
 * Waits for the projectile resolved by ProjectileAction to report an impact, then records the
 * impact and sends OnImpact. The handler is added in OnValidatedEnter and removed in OnExit while
 * the projectile still exists.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {

    /// <summary>
    /// Subscribes to the Projectiles impact event an fires the "OnImpact" event when the event is recieved.
    /// </summary>
    [ActionCategory("Projectile")]
	public class OnProjectileImpactAction : ProjectileAction {
		[ActionSection("Out")]
		public FsmVector2 ImpactPosition;
		public FsmVector2 ImpactNormal;

		public GameObject HitEntity;

		[ActionSection("Events")]
		public FsmEvent OnImpact;

		protected override void OnValidatedEnter()
		{
			_projectile.OnImpact += OnProjectileImpact;
		}

		private void OnProjectileImpact(HealthComponentProxy impactedProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, FXSurfaceType surfaceType, int hitLayer)
		{
			// The outputs are written before OnImpact is sent, so the state reached by the event
			// sees them; HitEntity is null when no health proxy was hit.
			ImpactPosition.Value = impactPos;
			ImpactNormal.Value = impactNormal;
			HitEntity = impactedProxy?.HealthComponent.gameObject;
			
			Fsm.Event(OnImpact);
			Finish();
		}

		public override void OnExit () {
			base.OnExit ();
			
			if(_projectile)
			{
				_projectile.OnImpact -= OnProjectileImpact;
			}
		}
	}
}

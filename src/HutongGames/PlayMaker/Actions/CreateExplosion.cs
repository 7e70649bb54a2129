/*
 * On state entry, picks a point from the Position object or, if that is empty, the FSM owner. It
 * spawns the optional FX prefab there, calls Explode on the ExplosionDescription with the owner's
 * CoreEntity, then sends SendEvent and finishes in the same call.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("Create an explosion on position or transform")]
    public class CreateExplosion : FsmStateAction
    {
        [Tooltip("The transform on which we create the explosion, if this is null we use Explosion Position")]
        public FsmGameObject Position;

        [Tooltip("The prefab with the explosion FX")]
        public FsmGameObject ExplosionFX;

        [Tooltip("The event to send when explosion has finished")]
        public FsmEvent SendEvent;

        public ExplosionDescription Explosion = new ExplosionDescription();

        public override void OnEnter()
        {
            // Vector2 keeps only the x and y of the transform position, so z is dropped.
            Vector2 pos;
            if (Position.Value != null)
            {
                pos = Position.Value.transform.position;
            }
            else
            {
                pos = Owner.gameObject.transform.position;
            }

            if (ExplosionFX.Value != null)
            {
                GameObject.Instantiate(ExplosionFX.Value, pos, Quaternion.identity);
            }

            // Explode is skipped when Explosion is null; the second argument is always
            // Vector2.zero here.
            Explosion?.Explode(pos, Vector2.zero, Owner.GetComponent<CoreEntity>());

            // SendEvent is fired before Finish, so the transition is requested while this action
            // is still running.
            Fsm.Event(SendEvent);
            Finish();
        }
    }
}

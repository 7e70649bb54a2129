/*
 * Removes a tag from the entity through the networked remove call on entering the state. When
 * AddTagOnExit is set, the action does not finish on enter and adds the tag back when the state
 * exits.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Entity/Tag")]
	public class RemoveEntityTagAction : AbstractEntityAction<CoreEntity>
	{
        [HideInInspector]
		public EntityTag TagToRemove;
        public FsmBool AddTagOnExit;
        
		protected override void OnValidatedEnter(){
           _component.RemoveTagNetworked(TagToRemove);

           if (!AddTagOnExit.Value) {
               Finish();
           }
		}

        public override void OnExit()
        {
            base.OnExit();
            
            if (AddTagOnExit.Value) {
              _component.AddTag(TagToRemove);
            }
        }
	}
}

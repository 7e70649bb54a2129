/*
 * Adds a tag to the entity on entering the state. When RemoveTagOnExit is set, the action does not
 * finish on enter and removes the tag again through the networked remove call when the state
 * exits.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
   	[ActionCategory("Entity/Tag")]
	public class AddEntityTagAction : AbstractEntityAction<CoreEntity>
	{
        [HideInInspector]
		public EntityTag TagToApply;
        public FsmBool RemoveTagOnExit;
        
		protected override void OnValidatedEnter(){
           _component.AddTag(TagToApply);
           
           if (!RemoveTagOnExit.Value) {
               Finish();
           }
		}

        public override void OnExit()
        {
            base.OnExit();
            
            if (RemoveTagOnExit.Value) {
              _component.RemoveTagNetworked(TagToApply);  
            }
        }
	}
}

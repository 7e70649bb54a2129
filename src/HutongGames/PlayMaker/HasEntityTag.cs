/*
 * Tests whether the entity carries a tag, sends EntityHasTag or EntityDoesNotHaveTag, then
 * finishes. UseFsmString picks the test: either a tag name from the FSM string, or the EntityTag
 * field with RequireAllTags passed along.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory("Entity/Tag")]
	public class HasEntityTag : AbstractEntityAction<CoreEntity>
	{
        [HideInInspector]
        public EntityTag TagToCheck;
		[HideIf("UseEntityTag")]
        public FsmString Tag = "";
        public FsmBool RequireAllTags;
        public FsmEvent EntityDoesNotHaveTag;
		public FsmEvent EntityHasTag;
		public bool UseFsmString = false;

		protected override void OnValidatedEnter()
		{
            if (UseFsmString && _component.HasTag(Tag.Value))
            {
                Fsm.Event(EntityHasTag);
            }
            else if (!UseFsmString && _component.HasTag(TagToCheck, RequireAllTags.Value))
            {
                Fsm.Event(EntityHasTag);
            }
            else {
				Fsm.Event(EntityDoesNotHaveTag);
			}
			Finish();
		}

		/// <summary>
		/// Used by the HideIf attribute on Tag, so the string field is hidden while the EntityTag
		/// field is in use.
		/// </summary>
		public bool UseEntityTag()
		{
			return !UseFsmString;
		}
	}
}

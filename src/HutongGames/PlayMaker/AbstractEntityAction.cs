/*
 * Base for state actions that work on one sub-component of type T on a target object. OnEnter
 * resolves the target from TargetCoreEntity and fetches T, finishing early when either is missing.
 * Only when both exist does it store the component and its CoreEntity in _component and _owner,
 * then call the subclass hook OnValidatedEnter. ErrorCheck adds an editor message when a
 * resolvable target lacks T.
 */
using HutongGames.PlayMaker.Actions;
using UnityEngine;
namespace HutongGames.PlayMaker
{
    public abstract class AbstractEntityAction<T> : FsmStateAction where T : EntitySubComponent
    {
        [RequiredField]
        [Tooltip("The entity to reference")]
        [UIHint(UIHint.Variable)]
        [DisplayOrder(0)]
        public FsmOwnerDefault TargetCoreEntity;

        /// <summary>
        /// Set by OnEnter before OnValidatedEnter runs, so subclasses can use it there without a
        /// null check.
        /// </summary>
        protected T _component;
        protected CoreEntity _owner;

        public override void OnEnter()
        {
            base.OnEnter();
            var go = Fsm.GetOwnerDefaultTarget(TargetCoreEntity);
            if (go == null)
            {
                Debug.LogWarning("No core entity found, finishing action on " + this.Fsm.Name);
                Finish();
                return;
            }

            _component = go.GetComponent<T>();
            if (!_component)
            {
                // The warning is suppressed when the FSM uses a template, but the action still
                // finishes.
                if (Fsm.Template == null)
                {
                    Debug.LogWarning("No component of type " + typeof(T) + " found, finishing action on " + _owner);
                }
                Finish();
                return;
            }

            _owner = _component.CoreEntity;
            OnValidatedEnter();
        }
        protected abstract void OnValidatedEnter();
        
        public override string ErrorCheck()
        {
            string text = base.ErrorCheck();
            // Only checked when a live FSM component and a target setting exist; the message
            // follows any base message, separated by a newline.
            if (this.Fsm.FsmComponent != null && this.TargetCoreEntity != null)
            {
                var goTarget = Fsm.GetOwnerDefaultTarget(TargetCoreEntity);
                if (goTarget && goTarget.GetComponent<T>() == null)
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        text += "\n";
                    }
                    text = text + "Target does not have a component of type \"" + typeof(T).Name;
                }
            }
            return text;
        }
    }
    
}

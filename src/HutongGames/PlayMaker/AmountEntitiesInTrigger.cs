namespace HutongGames.PlayMaker {
    /// <summary>
    /// Copies the number of entities inside an EntityTrigger on the target object into an FSM int
    /// on entering the state, then finishes. When the object or the component is missing, the int
    /// keeps its previous value.
    /// </summary>
    public class AmountEntitiesInTrigger : FsmStateAction
    {
        [Tooltip("The GameObject to detect collisions on.")]
        [CheckForComponent(typeof(EntityTrigger))]
        public FsmOwnerDefault gameObject;
        public FsmInt AmountOfPlayersInTrigger;

        private EntityTrigger _cachedProxy;
        
        public override void Reset()
        {
            base.Reset();
            gameObject = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            GetProxyComponent();

            if (_cachedProxy) {
                AmountOfPlayersInTrigger.Value = _cachedProxy.AmountOfEntitiesInside();
            }

            Finish();
        }

        void GetProxyComponent()
        {
            // The null-conditional skips GetComponent when no target object resolves, which leaves
            // the cache null.
            _cachedProxy = Fsm.GetOwnerDefaultTarget(gameObject)?.GetComponent<EntityTrigger>();
        }
    }
}

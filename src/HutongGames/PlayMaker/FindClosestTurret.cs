using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class FindClosestTurret : FsmStateAction
    {
        public FsmOwnerDefault CoreEntity;
        public FsmFloat MaxDistance = 10f; // Maximum radius for detection
        public FsmGameObject FoundTurret;
        public FsmVector2 TurretControlPosition;
        
        public FsmEvent FoundTurretEvent;
        public FsmEvent DidNotFindTurretEvent;

        [Tooltip("enabling this will call this action every frame")]
        public bool EveryFrame;
        public float DetectionInterval = 0.5f;

        protected CoreEntity _coreEntity;
        protected float _lastDetectionCheckTimestamp;

        public override void OnEnter()
        {
            base.OnEnter();
            FindTurret();

            if (!EveryFrame)
            {
                Finish();
            }
        }

        private void FindTurret()
        {
            // Distances are compared squared to avoid square roots. A MaxDistance of 10 gives a
            // cutoff of 100, so a turret 8 away (64) qualifies and one 11 away (121) does not.
            var closestTurretDistanceSqr = MaxDistance.Value * MaxDistance.Value;
            // Cleared first so a result from an earlier search never survives a search that finds
            // nothing.
            FoundTurret.Value = null;

            _coreEntity = Fsm.GetOwnerDefaultTarget(CoreEntity)?.GetComponent<CoreEntity>();
            if (!_coreEntity)
            {
                // Without a CoreEntity, neither event is sent.
                Finish();
                return;
            }

            foreach (var turret in TurretWeaponComponent.Turrets)
            {
                // If the turret is valid and not already claimed then add it on.
                if (turret && !turret.CurrentClaim)
                {

                    // Calculate the distance from the current position to the turret
                    var distanceSqr = (turret.transform.position - _coreEntity.transform.position).sqrMagnitude;

                    // Check if this turret is closer than the previous closest and within the max distance
                    if (distanceSqr < closestTurretDistanceSqr)
                    {
                        closestTurretDistanceSqr = distanceSqr;
                        FoundTurret.Value = turret.gameObject; // Set the closest turret as the output
                        // Written only when a turret is found, so after a miss it keeps its
                        // previous value.
                        TurretControlPosition.Value = turret.ControlPosition;
                    }
                }
            }

            // Check if no turret was found and fire the appropriate event
            if (FoundTurret.Value == null)
            {
                Fsm.Event(DidNotFindTurretEvent); // Trigger event if no turret is found
            }
            else
            {
                Fsm.Event(FoundTurretEvent); // Trigger event if turret is found
            }
        }

        public override void OnUpdate()
        {
            // Limits repeated searches to one per DetectionInterval seconds. With EveryFrame off,
            // the action already finished in OnEnter.
            if (EveryFrame && _lastDetectionCheckTimestamp + DetectionInterval > Time.time)
            {
                return;
            }

            _lastDetectionCheckTimestamp = Time.time;
            FindTurret();
        }
    }
}

/*
 * Finds the farthest entity that passes team, distance, angle and line-of-sight limits relative to
 * a source object and stores it in FoundEntity, raising OnFoundEntity or OnLostEntity when the
 * stored entity changes. OnEnter and OnUpdate both call FindFurthest, which enforces
 * FindCheckInterval itself. FindFurthest feeds each candidate to Validate, which keeps the running
 * farthest entity and its squared distance through ref arguments.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Character)]
    public class FindFurthestEntityAction : FsmStateAction
    {
        public FsmOwnerDefault SourceObject;

        [Tooltip("Maximum overall distance to search at, a negative value is ignored")]
        public FsmFloat MaxDistance = 20f;

        [Tooltip("Maximum distance left to search at, a negative value is ignored")]
        public FsmFloat MaxDistanceLeft = -1f;

        [Tooltip("Maximum distance right  to search at, a negative value is ignored")]
        public FsmFloat MaxDistanceRight = -1f;

        [Tooltip("Maximum distance above  to search at, a negative value is ignored")]
        public FsmFloat MaxDistanceAbove = -1f;

        [Tooltip("Maximum distance below  to search at, a negative value is ignored")]
        public FsmFloat MaxDistanceBelow = -1f;

        /// <summary>
        /// Unlike the angle limits of FindEntityAction, a value of zero or below disables these
        /// checks.
        /// </summary>
        [Tooltip("Maximum upward angle to search at, a negative value is ignored")]
        public FsmFloat MaxSearchAngleUp = -1f;

        [Tooltip("Maximum downward angle to search at, a negative value is ignored")]
        public FsmFloat MaxSearchAngleDown = -1f;

        public FsmBool IgnoreLineOfSight = false;
        public FsmFloat FindCheckInterval = 0.2f;
        public FsmBool NullFoundEntityOnEnter = true;
        public EntityTeam EntityTeamFilter;

        public FsmGameObject FoundEntity;
        public FsmEvent OnFoundEntity;
        public FsmEvent OnLostEntity;

        [ObjectType(typeof(LevelSectionBounds))]
        public FsmObject LevelSectionBounds;

        private UnityEngine.GameObject _gameObjectSource;
        private static UnityEngine.RaycastHit2D[] _raycastHitBuffer = new UnityEngine.RaycastHit2D[32];
        /// <summary>
        /// The timestamp is kept across state entries, so re-entering within the interval skips
        /// that entry's search.
        /// </summary>
        private float _lastCheckTimestamp;

        public override void OnEnter()
        {
            base.OnEnter();

            if (NullFoundEntityOnEnter.Value)
            {
                FoundEntity.Value = null;
            }

            // The enter that first resolves and caches the source returns without searching, so
            // the first search then comes from OnUpdate. A missing source ends the action.
            if (!_gameObjectSource)
            {
                _gameObjectSource = Fsm.GetOwnerDefaultTarget(SourceObject);

                if (!_gameObjectSource)
                {
                    Finish();
                }

                return;
            }

            FindFurthest();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            FindFurthest();
        }

        /// <summary>
        /// Because the interval check sits inside this method, the call from OnEnter is throttled
        /// too. Example: a check at 3.0 s with an interval of 0.2 blocks calls until 3.2 s.
        /// </summary>
        private void FindFurthest()
        {
            // Re-examine entities at a forced interval
            if (_lastCheckTimestamp + FindCheckInterval.Value > UnityEngine.Time.time)
            {
                return;
            }

            _lastCheckTimestamp = UnityEngine.Time.time;

            // Starting below zero lets the first passing entity win, even at zero distance.
            float furthestDistanceSq = -1.0f;

            CoreEntity furthestEntity = null;

            if (LevelSectionBounds.Value != null)
            {
                LevelSectionBounds levelSection = LevelSectionBounds.Value as LevelSectionBounds;

                System.Collections.Generic.List<CoreEntity> levelSectionEntities = new System.Collections.Generic.List<CoreEntity>();

                // Entities from the bounds query are not checked against the team mask again here.
                if (levelSection.GetAllEntitiesInBounds(EntityTeamFilter, ref levelSectionEntities))
                {
                    foreach (CoreEntity coreEntity in levelSectionEntities)
                    {
                        Validate(coreEntity, ref furthestEntity, ref furthestDistanceSq);
                    }
                }
            }
            else
            {
                foreach (System.Collections.Generic.KeyValuePair<EntityTeam, System.Collections.Generic.HashSet<CoreEntity>> teamPool in CoreEntity.All)
                {
                    if (Bitmask.CompareBitmask(teamPool.Key, EntityTeamFilter))
                    {
                        foreach (CoreEntity coreEntity in teamPool.Value)
                        {
                            Validate(coreEntity, ref furthestEntity, ref furthestDistanceSq);
                        }
                    }
                }
            }

            // Send events on found / lost target
            if ((UnityEngine.Object)FoundEntity.Value != (furthestEntity ? furthestEntity.gameObject : null))
            {
                // Unlike FindEntityAction, no event is sent when nothing is found and nothing was
                // held.
                FoundEntity.Value = furthestEntity ? furthestEntity.gameObject : null;

                if (furthestEntity == null)
                {
                    Fsm.Event(OnLostEntity);
                }
                else
                {
                    Fsm.Event(OnFoundEntity);
                }
            }
        }

        /// <summary>
        /// Leaves both ref values untouched unless the entity passes every check, and the entity
        /// must be strictly farther than the current best.
        /// </summary>
        private void Validate(CoreEntity entity, ref CoreEntity furthestEntity, ref float distanceSquared)
        {
            UnityEngine.Vector3 delta = UnityEngine.Vector3.zero;

            // Distance, axis limits and line of sight use the SensePosition when there is one,
            // while the angle uses transform positions.
            if (entity.HasAimingComponent)
            {
                delta = (UnityEngine.Vector3)entity.AimingComponent.SensePosition - _gameObjectSource.transform.position;
            }
            else
            {
                delta = entity.transform.position - _gameObjectSource.transform.position;
            }

            // The upper bound is MaxDistance squared and uses >, so an entity exactly at
            // MaxDistance stays in. Example: a limit of 20 gives 400, and squared distances of
            // 100, 300 and 450 leave the 300 one chosen.
            if (delta.sqrMagnitude <= distanceSquared || delta.sqrMagnitude > MaxDistance.Value * MaxDistance.Value)
            {
                return;
            }

            if (MaxDistanceLeft.Value >= 0f && delta.x < -MaxDistanceLeft.Value)
            {
                return;
            }

            if (MaxDistanceRight.Value >= 0f && delta.x > MaxDistanceRight.Value)
            {
                return;
            }

            if (MaxDistanceAbove.Value >= 0f && delta.y > MaxDistanceAbove.Value)
            {
                return;
            }

            if (MaxDistanceBelow.Value >= 0f && delta.y < -MaxDistanceBelow.Value)
            {
                return;
            }

            UnityEngine.Vector2 directionToEntity = (entity.transform.position - _gameObjectSource.transform.position).normalized;

            // Positive angles mean above the horizontal on either side: the reference is left or
            // right depending on the entity's side, and the left-side result is negated.
            float angleToEntity = UnityEngine.Vector2.SignedAngle(directionToEntity.x < 0 ? UnityEngine.Vector2.left : UnityEngine.Vector2.right, directionToEntity) * (directionToEntity.x < 0 ? -1 : 1);

            if (MaxSearchAngleUp.Value > 0f && angleToEntity > MaxSearchAngleUp.Value)
            {
                return;
            }

            if (MaxSearchAngleDown.Value > 0f && angleToEntity < -MaxSearchAngleDown.Value)
            {
                return;
            }

            if (!IgnoreLineOfSight.Value)
            {
                // Any impassable hit at a distance above zero rejects the entity; nothing checks
                // whether the hit belongs to the entity itself.
                int hits = UnityEngine.Physics2D.RaycastNonAlloc(_gameObjectSource.transform.position, delta.normalized, _raycastHitBuffer, delta.magnitude, PhysicsDefines.ImpassableLayerOnlyMask);

                for (int i = 0; i < hits; ++i)
                {
                    UnityEngine.RaycastHit2D hit = _raycastHitBuffer[i];

                    if (hit.collider && hit.distance > 0f)
                    {
                        return;
                    }
                }
            }

            distanceSquared = delta.sqrMagnitude;
            furthestEntity = entity;
        }
    }
}

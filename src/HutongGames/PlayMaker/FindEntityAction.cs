/*
 * Searches live entities for ones that pass team, class, tag, distance, angle and line-of-sight
 * filters relative to a source object, stores the chosen one and every match in FSM variables, and
 * sends events when the chosen entity changes. OnEnter caches the source and searches once, and
 * OnUpdate repeats the search at FindCheckInterval. FindEntity hands each candidate to the
 * overridable Validate, which uses Filter, then asks the overridable PickFromFilteredPool for the
 * result.
 */
namespace HutongGames.PlayMaker
{
    [ActionCategory("Entity/Find")]
    public class FindEntityAction : FsmStateAction
    {
        public FsmOwnerDefault SourceObject;

        /// <summary>
        /// FindEntity squares MaxDistance: the default 20 becomes a limit of 400, and a negative
        /// value removes the limit.
        /// </summary>
        [ActionSection("Distance Filter")]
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
        /// Angle limits are in degrees and are compared with the angle from Filter, where positive
        /// means above the horizontal. Without aim angles that angle never exceeds 90, so the
        /// default of 90 rejects nothing.
        /// </summary>
        [ActionSection("Angle Filter")]
        [Tooltip("Maximum upward angle to search at")]
        public FsmFloat MaxSearchAngleUp = 90;

        [Tooltip("Maximum downward angle to search at")]
        public FsmFloat MaxSearchAngleDown = 90;

        [HideIf("SourceHasNoAimingComponent")]
        public FsmBool AnglesAreAimAngles = false;

        [ActionSection("Misc")]
        public FsmBool IgnoreLineOfSight = false;
        /// <summary>
        /// Seconds between searches: zero searches on every update, and a negative value makes
        /// OnEnter search once and finish.
        /// </summary>
        public FsmFloat FindCheckInterval = 0.2f;
        /// <summary>
        /// Clearing both outputs on enter makes a still-present entity count as newly found, so
        /// OnFoundEntity is raised again.
        /// </summary>
        public FsmBool NullFoundEntityOnEnter = true;

        [ActionSection("Output")]
        public FsmGameObject FoundEntity;

        [ArrayEditor(VariableType.GameObject)]
        public FsmArray FoundEntitiesThatMatchFilter;

        [ActionSection("Events")]
        public FsmEvent OnFoundEntity;
        public FsmEvent OnLostEntity;
        public FsmEvent OnNoEntityFound;

        [ActionSection("Tag & team Filter")]
        public EntityTeam EntityTeamFilter;

        /// <summary>
        /// Class filtering applies only when EntityTeamFilter equals the players team and only in
        /// the CoreEntity.All search, not in a level-section search.
        /// </summary>
        public bool SpecificClass;

        [HideIf("UseSpecificClass")]
        public CharacterClassId CharacterClass;

        public FsmString WithEntityTag;

        [ObjectType(typeof(LevelSectionBounds))]
        public FsmObject LevelSectionBounds;

        protected UnityEngine.GameObject _gameObjectSource;

        /// <summary>
        /// Shared by every instance; each line-of-sight cast writes at most 32 hits into it, and
        /// Filter reads them right away.
        /// </summary>
        protected static UnityEngine.RaycastHit2D[] _raycastHitBuffer = new UnityEngine.RaycastHit2D[32];

        protected float _lastCheckTimestamp;

        public override void OnEnter()
        {
            base.OnEnter();

            if (NullFoundEntityOnEnter.Value)
            {
                FoundEntity.Value = null;
                FoundEntitiesThatMatchFilter.Clear();
            }

            // The source is looked up only while none is cached; if none is found, the action ends
            // without searching.
            if (!_gameObjectSource)
            {
                _gameObjectSource = Fsm.GetOwnerDefaultTarget(SourceObject);

                if (!_gameObjectSource)
                {
                    Finish();

                    return;
                }
            }

            FindEntity();

            // No interval = only tick once = done
            if (FindCheckInterval.Value < 0)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Example: a search at 5.0 s with an interval of 0.2 makes updates skip until
            // Time.time reaches 5.2.
            if (_lastCheckTimestamp + FindCheckInterval.Value > UnityEngine.Time.time)
            {
                return;
            }

            FindEntity();
        }

        protected void FindEntity()
        {
            _lastCheckTimestamp = UnityEngine.Time.time;

            // Squared distances avoid square roots, and float.MaxValue lets any distance pass when
            // MaxDistance is negative.
            float maxDistanceSqrd = MaxDistance.Value < 0f ? float.MaxValue : MaxDistance.Value * MaxDistance.Value;

            System.Collections.Generic.List<CoreEntity> filteredPool = new System.Collections.Generic.List<CoreEntity>();

            CoreEntity closestEntity;

            if (LevelSectionBounds.Value != null)
            {
                LevelSectionBounds levelSection = LevelSectionBounds.Value as LevelSectionBounds;

                System.Collections.Generic.List<CoreEntity> levelSectionEntities = new System.Collections.Generic.List<CoreEntity>();

                if(levelSection.GetAllEntitiesInBounds(EntityTeamFilter, ref levelSectionEntities))
                {
                    foreach (CoreEntity coreEntity in levelSectionEntities)
                    {
                        if (Bitmask.CompareBitmask(coreEntity.EntityTeam, EntityTeamFilter))
                        {
                            Validate(coreEntity, ref filteredPool, ref maxDistanceSqrd);
                        }
                    }
                }
            }
            else
            {
                // CoreEntity.All groups entities by team, and only the groups whose key matches
                // the EntityTeamFilter bitmask are walked.
                foreach (System.Collections.Generic.KeyValuePair<EntityTeam, System.Collections.Generic.HashSet<CoreEntity>> teamPool in CoreEntity.All)
                {
                    if (Bitmask.CompareBitmask(teamPool.Key, EntityTeamFilter))
                    {
                        foreach (CoreEntity coreEntity in teamPool.Value)
                        {
                            // The class filter skips players of other classes.
                            if (EntityTeamFilter == EntityTeam.ET_TEAM_1_Players && SpecificClass && coreEntity.ClassComponent.GetCharacterClassId() != this.CharacterClass)
                            {
                                continue;
                            }
                            Validate(coreEntity, ref filteredPool, ref maxDistanceSqrd);
                        }
                    }
                }
            }

            // By default this is the first pooled entity in iteration order, not the nearest one.
            closestEntity = PickFromFilteredPool(ref filteredPool);

            // Send events on found / lost target
            if ((UnityEngine.Object)FoundEntity.Value != (closestEntity ? closestEntity.gameObject : null))
            {
                // Events fire on change: a new or different entity raises OnFoundEntity and losing
                // one raises OnLostEntity, while finding nothing when nothing was held raises
                // OnNoEntityFound on every search.
                FoundEntity.Value = closestEntity ? closestEntity.gameObject : null;

                if (closestEntity == null)
                {
                    Fsm.Event(OnLostEntity);
                }
                else
                {
                    Fsm.Event(OnFoundEntity);
                }
            }
            else if (closestEntity == null)
            {
                Fsm.Event(OnNoEntityFound);
            }

            // The array is resized to the pool size, so an empty pool empties it.
            FoundEntitiesThatMatchFilter.Resize(filteredPool.Count);

            for (int i = 0; i < filteredPool.Count; ++i)
            {
                FoundEntitiesThatMatchFilter.Set(i, filteredPool[i].gameObject);
            }
        }

        /// <summary>
        /// Overrideable - choose an entity from the filtered pool
        /// </summary>
        protected virtual CoreEntity PickFromFilteredPool(ref System.Collections.Generic.List<CoreEntity> filteredPool)
        {
            if (filteredPool.Count <= 0) return null;

            return filteredPool[0];
        }

        /// <summary>
        /// Keeps every entity that passes Filter and leaves the distance limit unchanged; overrides
        /// may tighten the limit through the ref argument.
        /// </summary>
        protected virtual void Validate(CoreEntity entity, ref System.Collections.Generic.List<CoreEntity> currentBestChoices, ref float distanceSquared)
        {
            float sqrdDistance = 0;

            if (Filter(entity, distanceSquared, out sqrdDistance))
            {
                currentBestChoices.Add(entity);
            }
        }

        /// <summary>
        /// Checks, in order, null, overall distance, the four axis limits, tag, angle and line of
        /// sight. Once the entity is non-null, sqrdDistance holds the squared distance even if a
        /// later check fails.
        /// </summary>
        protected bool Filter(CoreEntity entity, float maxDistanceSqrd, out float sqrdDistance)
        {
            UnityEngine.Vector3 delta = UnityEngine.Vector3.zero;

            if (entity == null)
            {
                sqrdDistance = 0.0f;

                return false;
            }

            // Entities with an aiming component are measured to their SensePosition, but the angle
            // check below uses transform positions.
            if (entity.HasAimingComponent)
            {
                delta = (UnityEngine.Vector3)entity.AimingComponent.SensePosition - _gameObjectSource.transform.position;
            }
            else
            {
                delta = entity.transform.position - _gameObjectSource.transform.position;
            }

            sqrdDistance = delta.sqrMagnitude;

            // The check uses >=, so with a limit of 400 a squared distance of exactly 400 fails.
            if (delta.sqrMagnitude >= maxDistanceSqrd)
            {
                return false;
            }

            // Axis limits are in world units and are skipped when negative. Example: a
            // MaxDistanceLeft of 5 rejects an entity with a delta.x of -6.
            if (MaxDistanceLeft.Value >= 0f && delta.x < -MaxDistanceLeft.Value)
            {
                return false;
            }

            if (MaxDistanceRight.Value >= 0f && delta.x > MaxDistanceRight.Value)
            {
                return false;
            }

            if (MaxDistanceAbove.Value >= 0f && delta.y > MaxDistanceAbove.Value)
            {
                return false;
            }

            if (MaxDistanceBelow.Value >= 0f && delta.y < -MaxDistanceBelow.Value)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(WithEntityTag.Value) && !entity.HasTag(WithEntityTag.Value))
	    	{
                return false;
            }

            UnityEngine.Vector2 directionToEntity = (entity.transform.position - _gameObjectSource.transform.position).normalized;

            float angleToEntity = 0;

            // With AnglesAreAimAngles set and an AimingComponent on the source, the angle is taken
            // against the source's FacingDirectionVectorMultiplier and scaled by its
            // FacingDirection.
            if (AnglesAreAimAngles.Value && _gameObjectSource.GetComponent<AimingComponent>())
            {
                AimingComponent sourceAiming = _gameObjectSource.GetComponent<AimingComponent>();

                angleToEntity = UnityEngine.Vector2.SignedAngle(sourceAiming.FacingDirectionVectorMultiplier, directionToEntity) * sourceAiming.FacingDirection;
            }
            else
            {
                // The reference is left or right depending on the entity's side, and the left-side
                // result is negated, so positive means upward on both sides. Example: a direction
                // of (-0.71, 0.71) gives -45 from left, which is flipped to 45.
                angleToEntity = UnityEngine.Vector2.SignedAngle(directionToEntity.x < 0 ? UnityEngine.Vector2.left : UnityEngine.Vector2.right, directionToEntity) * (directionToEntity.x < 0 ? -1 : 1);
            }

            if (angleToEntity > MaxSearchAngleUp.Value)
            {
                return false;
            }

            if (angleToEntity < -MaxSearchAngleDown.Value)
            {
                return false;
            }

            if (!IgnoreLineOfSight.Value)
            {
                int hits = UnityEngine.Physics2D.RaycastNonAlloc(_gameObjectSource.transform.position, delta.normalized, _raycastHitBuffer, delta.magnitude, PhysicsDefines.ImpassableLayerOnlyMask);

                for (int i = 0; i < hits; ++i)
                {
                    UnityEngine.RaycastHit2D hit = _raycastHitBuffer[i];

                    // The first hit beyond zero distance decides, and zero-distance hits such as a
                    // collider around the ray origin are skipped. The entity is visible only if
                    // that collider carries a HealthComponentProxy whose entity is the target.
                    if (hit.collider && hit.distance > 0f)
                    {
                        HealthComponentProxy healthProxy = hit.collider.gameObject.GetComponent<HealthComponentProxy>();

                        if (healthProxy && healthProxy.HealthComponent.CoreEntity == entity) return true;

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Drives HideIf on AnglesAreAimAngles; a null Fsm or a missing source also hides the
        /// option.
        /// </summary>
        public bool SourceHasNoAimingComponent()
        {
            UnityEngine.GameObject sourceObject = Fsm?.GetOwnerDefaultTarget(SourceObject);

            return (!sourceObject || !sourceObject.GetComponent<AimingComponent>());
        }

        public bool UseSpecificClass()
        {
            return !SpecificClass;
        }
    }
}

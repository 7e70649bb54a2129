/*
 * Chooses an opposing team to target by scoring every entity of each team that has a positive
 * weight. The score is squared distance divided by the team's weight, so a larger weight makes
 * that team's entities look nearer. Entities with an unobstructed line from the owner's sense
 * position outrank blocked ones. The winner's team, object and position go to the outputs. The
 * action can repeat each frame and can finish once any team has been found.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will go through all the teams and pick one team to target (also out the target object in this team).
	/// Faster teams (lower) will be targeted with a higher weight.
	/// </summary>
	[ActionCategory((ActionCategory)5)]
	public class DecideTargetTeam : AbstractEntityAction<CoreEntity>
	{
		/// <summary>
		/// Indexed in step with EnumValueCollections.ENTITY_TEAMS, and the loop runs over this
		/// array's length, so it must not be longer than that collection.
		/// </summary>
		public float[] TeamWeights;

		[ObjectType(typeof(EntityTeam))]
		public FsmEnum OutTargetTeam = EntityTeam.ET_TEAM_1_Players;

		[TooltipAttribute("This is used to determine the object of A valid target without having to do a detect target fallback")]
		public FsmGameObject OutTargetObject;

		[TooltipAttribute("This is used to determine the position of A valid target without having to do a detect target fallback")]
		public FsmVector2 OutTargetPos;

		[TooltipAttribute("Use to check how far the enemy is so targets out of reach aren't targeted")]
		public FsmFloat Distance;

		[TooltipAttribute("Used to check the decision every frame to make sure we are covering all newly spawned entities as well")]
		public FsmBool EveryFrame = false;

		[TooltipAttribute("Used to decide to stop updating when a targetTeam has been found")]
		public FsmBool StopWhenTargetTeamFound = false;

		protected EntityTeam _targetTeam = EntityTeam.ET_TEAM_1_Players;
		protected bool _targetTeamFound;

		protected override void OnValidatedEnter()
		{
			UpdateTargetTeam();
			if (!EveryFrame.Value)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			UpdateTargetTeam();
			if (StopWhenTargetTeamFound.Value && _targetTeamFound)
			{
				Finish();
			}
		}

		protected void UpdateTargetTeam()
		{
			float bestScore = float.MaxValue;
			bool hasVisibleTarget = false;
			for (int i = 0; i < TeamWeights.Length; i++)
			{
				EntityTeam entityTeam = EnumValueCollections.ENTITY_TEAMS[i];
				// The owner's own team and teams with a weight of zero or less are skipped.
				if (_component.EntityTeam != entityTeam && !(TeamWeights[i] <= 0f))
				{
					foreach (CoreEntity candidate in CoreEntity.All[entityTeam])
					{
						float sqrDistance = Vector2.SqrMagnitude((candidate.HasAimingComponent ? candidate.AimingComponent.SensePosition : ((Vector2)candidate.transform.position)) - _component.AimingComponent.SensePosition);
						// Example: an entity 10 away on a team weighted 2 scores 100/2 = 50. It
						// beats an entity 8 away on a team weighted 1, which scores 64.
						float weightedDistance = sqrDistance / TeamWeights[i];
						// Once a visible target exists, only candidates with a strictly lower
						// score are raycast.
						if (hasVisibleTarget && !(bestScore > weightedDistance))
						{
							continue;
						}
						Vector2 direction = (candidate.HasAimingComponent ? candidate.AimingComponent.SensePosition : ((Vector2)candidate.transform.position)) - _component.AimingComponent.SensePosition;
						// A hit on the impassable layer means the line is blocked. A blocked
						// candidate is kept only while no visible one has been found; a visible
						// candidate always takes over.
						if (Physics2D.Raycast(_component.AimingComponent.SensePosition, direction, Mathf.Sqrt(sqrDistance), PhysicsDefines.ImpassableLayerOnlyMask))
						{
							if (!hasVisibleTarget && bestScore > weightedDistance)
							{
								SetTargettedTeam(entityTeam, candidate);
								bestScore = weightedDistance;
							}
						}
						else
						{
							SetTargettedTeam(entityTeam, candidate);
							bestScore = weightedDistance;
							hasVisibleTarget = true;
						}
					}
				}
			}
			// Holds the weighted squared distance, not a plain distance, and float.MaxValue when
			// no candidate was scored.
			Distance.Value = bestScore;
			if (_targetTeamFound)
			{
				OutTargetTeam.Value = _targetTeam;
			}
		}

		protected void SetTargettedTeam(EntityTeam target, CoreEntity targetEntity)
		{
			_targetTeam = target;
			_targetTeamFound = true;
			OutTargetObject.Value = targetEntity.gameObject;
			OutTargetPos.Value = (targetEntity.HasAimingComponent ? targetEntity.AimingComponent.SensePosition : ((Vector2)targetEntity.transform.position));
		}
	}
}

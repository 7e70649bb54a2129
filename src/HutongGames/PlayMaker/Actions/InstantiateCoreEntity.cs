/*
 * On the master client only, spawns the chosen CoreEntity prefab as a networked scene object and
 * stores it in SpawnedEntity. Placement comes from an optional spawn point plus an offset, or from
 * Position and Rotation alone. The action then finishes on every client.
 */
using HutongGames.PlayMaker;
using Photon.Pun;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Network )]
	public class InstantiateCoreEntity : FsmStateAction
	{
		[CheckForComponent( typeof(CoreEntity) )]
		public FsmGameObject PrefabToSpawn;

		[Tooltip( "Optional Spawn Point." )]
		public FsmGameObject SpawnPoint;

		[Tooltip( "Position. If a Spawn Point is defined, this is used as a local offset from the Spawn Point position." )]
		public FsmVector3 Position;

		[Tooltip( "Rotation. NOTE: Overrides the rotation of the Spawn Point." )]
		public FsmQuaternion Rotation;


		[ActionSection( "Output" )]
		[UIHint( UIHint.Variable )]
		[Tooltip( "Optionally store the created object." )]
		public FsmGameObject SpawnedEntity;


		public override void Reset()
		{
			PrefabToSpawn = null;
			SpawnPoint = null;
			// UseVariable with no variable chosen makes Position and Rotation count as None, so
			// placement falls back to the spawn point or to the origin and identity rotation.
			Position = new FsmVector3 { UseVariable = true };
			Rotation = new FsmQuaternion { UseVariable = true };
			SpawnedEntity = null;
		}

		public override void OnEnter()
		{
			if ( GGWPUNRoomManager.IsMasterClient )
			{
				Instantiate();
			}
			Finish();
		}

		private void Instantiate()

		{
			if ( PrefabToSpawn.Value == null )
			{
				Debug.LogError( "Attempted to instantiate null entity", Fsm.Owner );
				return;
			}

			// The position is held as a Vector2, so any z from the spawn point or the offset is
			// dropped; e.g. a spawn point at (3,2,5) with offset (1,1,0) gives (4,3).
			Vector2 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			if ( SpawnPoint.Value != null )
			{
				pos = SpawnPoint.Value.transform.position;
				if ( !Position.IsNone )
				{
					pos += (Vector2)Position.Value;
				}

				// Without a Rotation value the spawned entity copies the spawn point's rotation;
				// with one, that value is used as is.
				rot = Rotation.IsNone ? SpawnPoint.Value.transform.rotation : Rotation.Value;
			}
			else
			{
				if ( !Position.IsNone )
				{
					pos = Position.Value;
				}

				if ( !Rotation.IsNone )
				{
					rot = Rotation.Value;
				}
			}

			SpawnedEntity.Value = GGWPUNUtility.PUNInstantiateSceneObject( PrefabToSpawn.Value, pos, rot );
		}
	}
}

/*
 * Finds the entry in Array nearest the reference object and stores it in PickedObject. Positions
 * are compared in 2D, using the CoreEntity pivot where an object has one and the transform
 * position otherwise.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.Assertions.Must;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( "Entity/Pick" )]
	public class PickClosestObjectFromArrayAction : FsmStateAction
	{
		public FsmOwnerDefault ReferencePoint;
		protected GameObject _reference;

		[ArrayEditor( VariableType.GameObject, "", 0, 0, 65536 )]
		public FsmArray Array;
		public FsmGameObject PickedObject;

		public override void OnEnter()
		{
			base.OnEnter();

			_reference = Fsm.GetOwnerDefaultTarget( ReferencePoint );
			if(!_reference)
			{
				Finish();
				return;
			}


			if ( Array.Length > 0 )
			{
				Vector2 referencePos = _reference.GetComponent<CoreEntity>() ? _reference.GetComponent<CoreEntity>().PivotPosition : (Vector2)_reference.transform.position;
				// Squared distances keep the same order as real ones. The strict less-than makes
				// the earlier entry win a tie. Entries that are not GameObjects are skipped, and
				// if none qualifies, PickedObject keeps its previous value.
				float closestPos = float.MaxValue;
				for ( int i = 0; i < Array.Values.Length; i++ )
				{
					GameObject gameObject = Array.Values[i] as GameObject;

					if ( gameObject )
					{
						Vector2 pointToCompare = (gameObject.GetComponent<CoreEntity>() ? gameObject.GetComponent<CoreEntity>().PivotPosition : (Vector2)gameObject.transform.position) - referencePos;

						if (pointToCompare.sqrMagnitude < closestPos )
						{
							PickedObject.Value = gameObject;
							closestPos = pointToCompare.sqrMagnitude;
						}

					}


				}

			}

			Finish();
		}
	}

}

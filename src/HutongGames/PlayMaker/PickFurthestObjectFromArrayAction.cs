/*
 * Four actions that choose one GameObject from an FsmArray and store it in PickedObject: the
 * element farthest from a reference, a random element, or an element ranked by its distance to an
 * entity team. A position comes from a CoreEntity's PivotPosition when the object has one,
 * otherwise from its transform in 2D. Squared magnitudes order the same as distances, so no square
 * roots are taken. Every action finishes within OnEnter.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {

	[ActionCategory("Entity/Pick")]
	public class PickFurthestObjectFromArrayAction : FsmStateAction {
		public FsmOwnerDefault ReferencePoint;

		[ArrayEditor(VariableType.GameObject, "")]
		public FsmArray Array;

		public FsmGameObject PickedObject;

		protected GameObject _reference;

		public override void OnEnter () {
			base.OnEnter ();

			// Resolves the owner or the specified GameObject; with none, or with an empty array,
			// the action finishes without touching PickedObject.
			_reference = Fsm.GetOwnerDefaultTarget (ReferencePoint);

			if (!_reference) {
				Finish ();
				return;
			}

			if (Array.Length <= 0) {
				Finish ();
				return;
			}

			var referencePosition = _reference.GetComponent<CoreEntity>() ? _reference.GetComponent<CoreEntity>().PivotPosition : (Vector2)_reference.transform.position;
			var distance = 0.0f;

			foreach (var element in Array.Values) {
				var entityObject = element as GameObject;

				if (entityObject) {
					var position = entityObject.GetComponent<CoreEntity>() ? entityObject.GetComponent<CoreEntity>().PivotPosition : (Vector2)entityObject.transform.position;
					var distanceVector = position - referencePosition;

					// The strict comparison starting from zero keeps the first of several equal
					// maxima and never picks an object at the reference position. Example: with
					// the reference at (0,0) and elements at (3,4) and (-6,0), the squared
					// distances are 25 and then 36, so the second element is picked.
					if (distanceVector.sqrMagnitude > distance) {
						PickedObject.Value = entityObject;
						distance = distanceVector.sqrMagnitude;
					}
				}
			}

			Finish();
		}
	}
	[ActionCategory("Entity/Pick")]
	public class PickRandomObjectFromArrayAction : FsmStateAction {
		[ArrayEditor(VariableType.GameObject, "")]
		public FsmArray Array;

		public FsmGameObject PickedObject;

		protected GameObject _reference;

		public override void OnEnter () {
			base.OnEnter ();
			PickedObject.Value = null;

			if (Array.Length <= 0) {
				Finish ();
				return;
			}
			
			// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
			// Length-1; an element that is not a GameObject yields null.
			PickedObject.Value = Array.Values[Random.Range(0, Array.Length)] as GameObject;

			Finish ();
		}
	}

	[ActionCategory("Entity/Pick")]
	public class PickFurthestObjectFromEntityTeamFromArrayAction : FsmStateAction {
		[ArrayEditor(VariableType.GameObject, "")]
		public FsmArray Array;

		public EntityTeam Team;

		public FsmGameObject PickedObject;

		protected GameObject _reference;

		public override void OnEnter () {
			base.OnEnter();
			PickedObject.Value = null;

			if (Array.Length <= 0) {
				Finish ();
				return;
			}

			var maxDistance = 0.0f;

			// For each team entity, finds its nearest array object, then keeps the entity whose
			// nearest distance is largest and outputs that object. Example: members at (0,0) and
			// (10,0) with objects at (1,0) and (12,0) give nearest squared distances 1 and 4, so
			// (12,0) is picked.
			foreach (var entity in CoreEntity.All[Team]) {
				var distanceSqr = float.MaxValue;
				var pivot = entity.PivotPosition;
				GameObject pickedObject = null;

				foreach (var element in Array.Values) {
					var entityObject = element as GameObject;

					if (entityObject) {
						var newPosition = (entityObject.GetComponent<CoreEntity>() ? entityObject.GetComponent<CoreEntity>().PivotPosition : (Vector2)entityObject.transform.position) - pivot;

						if (newPosition.sqrMagnitude < distanceSqr) {
							pickedObject = entityObject;
							distanceSqr = newPosition.sqrMagnitude;
						}
					}
				}

				if (distanceSqr > maxDistance) {
					maxDistance = distanceSqr;
					PickedObject.Value = pickedObject;
				}
			}

			Finish();
		}
	}

	[ActionCategory("Entity/Pick")]
	public class PickClosestObjectToEntityTeamFromArrayAction : FsmStateAction {
		[ArrayEditor(VariableType.GameObject, "")]
		public FsmArray Array;

		public EntityTeam Team;

		public FsmGameObject PickedObject;

		protected GameObject _reference;

		public override void OnEnter () {
			base.OnEnter();
			PickedObject.Value = null;

			if (Array.Length <= 0) {
				Finish ();
				return;
			}

			var minDistance = float.MaxValue;

			// Runs the same nearest-object search per team entity but keeps the smallest result;
			// with the same members and objects, (1,0) is picked.
			foreach (var entity in CoreEntity.All[Team]) {
				var distanceSqr = float.MaxValue;
				var pivot = entity.PivotPosition;
				GameObject pickedObject = null;

				foreach (var element in Array.Values) {
					var entityObject = element as GameObject;

					if (entityObject) {
						var newPosition = (entityObject.GetComponent<CoreEntity>() ? entityObject.GetComponent<CoreEntity>().PivotPosition : (Vector2)entityObject.transform.position) - pivot;

						if (newPosition.sqrMagnitude < distanceSqr) {
							pickedObject = entityObject;
							distanceSqr = newPosition.sqrMagnitude;
						}
					}
				}

				if (distanceSqr < minDistance) {
					minDistance = distanceSqr;
					PickedObject.Value = pickedObject;
				}
			}

			Finish();
		}
	}
}

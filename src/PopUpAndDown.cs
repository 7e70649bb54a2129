/*
 * Slides a RectTransform from a start offset to an end offset, holds it, then slides it back, as a
 * three-state machine driven by Update. At the end it destroys the given object, or, if none is
 * set, disables itself and resets so that enabling it again replays the animation.
 */
using UnityEngine;

[RequireComponent( typeof(RectTransform) )]
public class PopUpAndDown : MonoBehaviour
{
	[SerializeField]
	private float _endingVerticalOffset;
	[SerializeField]
	private float _startingVerticalOffset = -50f;

	[SerializeField]
	private float _timeToHold = 5f;
	[SerializeField]
	private float _timeToPop = .5f;

	private float _startingYPosition;

	private float _elapsedHoldTime = 0f;
	private float _elapsedPopTime = 0f;

	private ProgressState _currentState = ProgressState.PoppingUp;

	private RectTransform _linkedRect;

	[SerializeField]
	private GameObject _objectToKillOnComplete;

	private enum ProgressState {
		PoppingUp,
		Holding,
		PoppingDown
	}

	private void Awake() {
		_linkedRect = GetComponent<RectTransform>();
		_startingYPosition = _linkedRect.anchoredPosition.y;
		// Offsets are relative to the Y captured here, so by default the rect starts 50 units
		// lower.
		_linkedRect.anchoredPosition = new Vector2( _linkedRect.anchoredPosition.x, _startingYPosition + _startingVerticalOffset );
	}

	private void Update() {
		switch ( _currentState ) {
		case ProgressState.PoppingUp:
		ProcessPopUp();
		break;
		case ProgressState.Holding:
		ProcessHold();
		break;
		case ProgressState.PoppingDown:
		ProcessPopDown();
		break;
		}
	}

	private void ProcessPopUp() {
		_elapsedPopTime += Time.deltaTime;

		if ( _elapsedPopTime > _timeToPop ) {
			// Clamping keeps progress at exactly 1, so the hold position matches the end offset.
			_elapsedPopTime = _timeToPop;

			_currentState = ProgressState.Holding;
		}
		PlaceBasedOnProgress();
	}

	private void ProcessHold() {
		_elapsedHoldTime += Time.deltaTime;

		if ( _elapsedHoldTime > _timeToHold ) {
			_currentState = ProgressState.PoppingDown;
		}
	}

	private void ProcessPopDown() {
		// The pop timer counts back down from _timeToPop, so sliding down mirrors the way up.
		_elapsedPopTime -= Time.deltaTime;

		if ( _elapsedPopTime < 0f ) {
			if ( _objectToKillOnComplete ) {
				Destroy( _objectToKillOnComplete );
			}
			else {
				this.enabled = false;
				_currentState = ProgressState.PoppingUp;
				_elapsedHoldTime = 0f;
				_elapsedPopTime = 0f;
			}
		}
		PlaceBasedOnProgress();
	}

	private void PlaceBasedOnProgress() {
		// With _timeToPop 0.5 and 0.25 elapsed, alpha is 0.5 and the rect sits halfway between the
		// offsets; Mathf.Lerp clamps the slightly negative final alpha to the start offset.
		float alpha = _elapsedPopTime / _timeToPop;
		_linkedRect.anchoredPosition = new Vector2( _linkedRect.anchoredPosition.x, _startingYPosition +
			Mathf.Lerp( _startingVerticalOffset, _endingVerticalOffset, alpha ) );
	}
}

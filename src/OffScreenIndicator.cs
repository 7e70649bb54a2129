/*
 * Shows an arrow Image at the screen edge pointing toward a target outside the camera bounds. The
 * target is the parent object or an assigned one. The arrow appears only after _timeBeforeVisible
 * seconds have accumulated. Its local scale cancels the parent's scale, and it is positioned and
 * rotated each frame while visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class OffScreenIndicator : MonoBehaviour
{
	[SerializeField]
	Color _indicatorColour = Color.white;
	[SerializeField]
	Image _indicator;
	[SerializeField]
	float _timeBeforeVisible;
	[SerializeField]
	bool _parentIsTarget = true;

	/// <summary>
	/// Hidden in the inspector when the parent is used as the target.
	/// </summary>
	[HideInInspectorIf(nameof(_parentIsTarget))]
	[SerializeField]
	GameObject _target;

	/// <summary>
	/// Set in SetTarget. When present, its PivotPosition is aimed at instead of the transform
	/// position.
	/// </summary>
	CoreEntity _cachedTargetCoreEntity;
	float _elapsedTime;
	bool _timeReached;
	bool _targetOutOfScreen;

	void Start()
    {
		if (_parentIsTarget && transform.parent)
		{
			SetTarget(transform.parent.gameObject);
		}

		_indicator.enabled = false;
		_indicator.color = _indicatorColour;
		// Example: a parent lossy scale of 2 gives a local scale of 0.5. This is computed only in
		// Start and requires a parent transform.
		transform.localScale = TrueScale();
	}

    private void Update()
	{
		if (!_target)
		{
			return;
		}

		transform.localScale = transform.localScale;

		_targetOutOfScreen = !GameCamera.IsWithinCameraBounds(_target.transform.position);

		// Visibility runs before Timer, so the indicator appears on the frame after the delay is
		// reached.
		Visibility();

		if (!_timeReached)
		{
			Timer();
		}

		if (_indicator.enabled)
		{
			PointToTarget();
		}
	}

	public void SetTarget(GameObject target)
	{
		_target = target;
		_cachedTargetCoreEntity = target.GetComponent<CoreEntity>();
	}

	public void SetTimeBeforeVisible(float timeBeforeVisible)
	{
		_timeBeforeVisible = timeBeforeVisible;
		// Elapsed time is not reset. With 3 seconds accumulated and a new delay of 5, it appears
		// after 2 more seconds.
		_timeReached = false;
	}

	void Visibility()
	{
		_indicator.enabled = _timeReached && _targetOutOfScreen;
	}

	void Timer()
	{
		if(_timeReached && Cutscenes.IsPlaying)
		{
			return;
		}
		_elapsedTime += Time.deltaTime;
		if (_elapsedTime >= _timeBeforeVisible)
		{
			_timeReached = true;
		}
	}

	public void SetColour(Color colour)
	{
		_indicatorColour = colour;
		_indicator.color = _indicatorColour;
	}

	Vector2 GetTargetPosition()
	{
		if (_cachedTargetCoreEntity)
		{
			return _cachedTargetCoreEntity.PivotPosition;
		}
		return _target.transform.position;
	}

	void PointToTarget()
	{
		Vector2 targetPosition = GetTargetPosition();
		// The indicator is placed at the last camera-visible point toward the target.
		Vector3 screenPosition = GameCamera.LastVisiblePositionToTarget(targetPosition);

		Vector2 direction = GameCamera.DifferenceFromCameraCenter(targetPosition).normalized;
		// Up is turned away from the target, so the sprite's local down axis points toward the
		// target.
		transform.up = -direction;

		transform.position = screenPosition;
	}

	Vector3 TrueScale()
	{
		return new Vector3(1 / transform.parent.lossyScale.x, 1 / transform.parent.lossyScale.y, 1 / transform.parent.lossyScale.z);
	}
}

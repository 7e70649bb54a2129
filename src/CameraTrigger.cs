/*
 * Each frame, shifts TriggerBounds by the object's position and asks GameCamera whether those
 * bounds are within, or wholly within, the camera bounds. The enter or leave delegate fires only
 * when that answer changes, and CameraOverLapsTrigger holds the latest answer.
 */
using UnityEngine;

public class CameraTrigger : MonoBehaviour
{
	protected virtual void TriggerEntered()
	{
		if (TriggerEnterEvent != null)
        {
			TriggerEnterEvent();
		}
	}

	protected virtual void TriggerLeft()
    {
		if (TriggerLeaveEvent != null)
        {
			TriggerLeaveEvent();
		}
	}

	public bool CameraOverLapsTrigger { get; protected set; }

	public delegate void TriggerEnter();
	public TriggerEnter TriggerEnterEvent;

	public delegate void TriggerLeave();
	public TriggerLeave TriggerLeaveEvent;

	public bool WhollyWithin;

	public Bounds TriggerBounds;
	void Update()
	{
		bool noneCamera = false;


		Bounds cameraBounds = TriggerBounds;
		// Bounds is a struct, so this moves a copy and TriggerBounds stays a local offset; e.g.
		// center (1,0) at position (5,2) is tested at (6,2).
		cameraBounds.center += transform.position;
		
		if (WhollyWithin)
        {
			noneCamera = GameCamera.IsWhollyWithinCameraBounds(cameraBounds);
		}
		else
        {
			noneCamera = GameCamera.IsWithinCameraBounds(cameraBounds);
		}

		// Comparing with the stored flag turns the per-frame test into transitions, so subscribers
		// are called once per change rather than every frame.
		if (noneCamera != CameraOverLapsTrigger)
		{
			CameraOverLapsTrigger = noneCamera;
			if (CameraOverLapsTrigger)
			{
				TriggerEntered();
			}
			else
			{
				TriggerLeft();
			}
		}
	}
}

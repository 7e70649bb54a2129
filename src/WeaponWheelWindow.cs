/*
 * Radial weapon picker opened for a player's character. SetOwner builds one item per equipped
 * weapon, optionally with dividers. It also freezes the player's screen position, hides the aim
 * line, makes the camera ignore the character's aim and hooks pause and back input to Close. Each
 * LateUpdate turns stick or accumulated mouse movement into an angle and highlights, and so
 * equips, the item in that slice. Close undoes these changes and destroys the cursor and the
 * window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponWheelWindow : OwnedEntityUI
{
	[Header("Weapon wheel settings")]
	public WeaponWheelItem WeaponItemPrefab;
	public GameObject Divider;
	public Sprite CursorSprite;
	public Vector2 CursorScale = new Vector2(0.05f, 0.05f);
	
	[Header("Cursor input clamps")]
	public float CursorOuterRadius = 25f;
	public float CursorDeadzone = 5f;
	
	[Header("Internal References")]
	[SerializeField] protected RadialLayout _targetLayout;

	[Header("Sound")]
	public FXDescription OnOpenFX;
	public FXDescription OnCloseFX;

	protected Image _Cursor;
	
	protected List<WeaponWheelItem> _weaponImages = new List<WeaponWheelItem>();
	protected Vector2 _wheelCursorPosition = Vector2.zero;
	/// <summary>
	/// -1 means no item is highlighted.
	/// </summary>
	protected int _previousSelectedIndex = -1;

	protected PlayerInputComponent _inputComponent;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if(OnOpenFX != null && OnOpenFX.HasContent())
        {
			OnOpenFX.SpawnFX(this.transform.position, this.transform.rotation, null);
        }

		if (!Owner.HasWeaponManagerComponent || !Owner.HasOwner)
        {
			Close();
			return;
        }

        if (_targetLayout == null)
        {
			_targetLayout = GetComponentInChildren<RadialLayout>();
			if(_targetLayout == null)
            {
				Close();
				return;
            }
        }

		Owner.Owner.InputComponent.FreezeScreenPosition = true;

		List<GameObject> dividers = new List<GameObject>();
        foreach (Weapon weapon in Owner.WeaponManagerComponent.EquippedWeapons)
        {
            if (weapon)
            {
                WeaponWheelItem item = Instantiate(WeaponItemPrefab, _targetLayout.transform);

				if (Divider)
                {
					dividers.Add(Instantiate(Divider, _targetLayout.transform));
				}

                item.LinkWeapon(weapon, owner);
                _weaponImages.Add(item);
            }
        }

		// Items and dividers share the circle equally. Because 360 is an int, this is integer
		// division: four weapons with four dividers give 45, and seven entries give 51.
		float minAngle = 360 / Mathf.Max(1, _weaponImages.Count + dividers.Count);
		_targetLayout.MinAngle = minAngle;

		for(int i = 0; i < dividers.Count; i++)
        {
			// Dividers land on odd multiples of minAngle, for example 45, 135, 225 and 315 degrees
			// with four weapons and four dividers.
			dividers[i].transform.localRotation = Quaternion.Euler(0, 0, (i * 2 + 1) * minAngle);
        }
		
		if (CursorSprite)
		{
			GameObject CursorObj = new GameObject("WeaponWheelCursor");
			_Cursor = CursorObj.AddComponent<Image>();
			_Cursor.sprite = CursorSprite;
			// The cursor is parented to the canvas, not to the window, so Close destroys it
			// separately.
			_Cursor.transform.SetParent(CanvasManager.GetCanvasTransform());
			_Cursor.transform.localScale = CursorScale;
		}

		if (Owner.GetComponent<AimLineRenderComponent>())
		{
			Owner.GetComponent<AimLineRenderComponent>().SetAimTargetEnabled(false, 0);
		}

		_inputComponent = Owner.Owner.InputComponent;
		GameCamera.IgnorePlayerCharacterAim(Owner);

		if (LevelManager.Instance)
		{
			LevelManager.Instance.OnPause += Close;
		}

		if (Owner.HasOwner)
		{
			Owner.Owner.InputComponent.OnPressedBack += CloseByInput;
        }
    }

    private void CloseByInput(ZENMERENPlayer player)
    {
        Close();
    }

    protected void LateUpdate()
    {
		float selectionAngle = _weaponImages.Count > 0 ? DetermineSelectionAngle() : -1;
		int selectedIndex = -1;

		if (selectionAngle >= 0)
		{
			// Slices are 360 / count whole degrees wide. With four items, an angle of 200 picks
			// 200 / 90 = 2, and an angle of exactly 360 gives 4, which SelectIndex wraps to 0.
			selectedIndex = (int)selectionAngle / (360 / _weaponImages.Count);
		}

		SelectIndex(selectedIndex);

		if (_Cursor)
		{
			_Cursor.transform.position = (Vector2)this.transform.position + _wheelCursorPosition;
		}

		//Set the pivot point to the player character
		if (Owner && Owner.HasAimingComponent)
		{
			Vector3 screenPos = GameCamera.MainCamera.WorldToScreenPoint(Owner.PivotPosition);
			transform.position = screenPos;
		}
	}

	public void NextWeapon()
    {
		if (_previousSelectedIndex >= 0)
		{
			int newIndex = (_previousSelectedIndex + 1) % _weaponImages.Count;
			SelectIndex(newIndex);
			SetCursorPositionToIndex(newIndex);
		}
		else
		{
			// With nothing selected, Next starts at the first item and Previous at the last, and
			// neither moves the cursor.
			SelectIndex(0);
		}
    }

	public void PreviousWeapon()
    {
		if(_previousSelectedIndex >= 0)
        {
			// Adding the count keeps the step non-negative, so with four items the step back from
			// 0 goes to 3.
			int newIndex = (_previousSelectedIndex - 1 + _weaponImages.Count) % _weaponImages.Count;
			SelectIndex(newIndex);
			SetCursorPositionToIndex(newIndex);
		}
        else
        {
			SelectIndex(_weaponImages.Count - 1);
		}
	}

	public void SetCursorPositionToIndex(float index)
    {
		// Places the cursor halfway between the deadzone and the outer radius, 15 with the
		// defaults, turned index / count of a full circle from straight up.
		_wheelCursorPosition = (Vector2)(Quaternion.Euler(0, 0, ((float)index / (float)_weaponImages.Count) * 360f) * Vector2.up) * (CursorDeadzone + (CursorOuterRadius - CursorDeadzone) / 2);
	}

	private void SelectIndex(int index)
    {
		if(index >= 0)
        {
			index %= _weaponImages.Count;
		}

		// Returning on an unchanged index means Highlight, which equips the weapon and plays its
		// sound, runs only once per change.
		if (index == _previousSelectedIndex)
        {
			return;
        }

		if(_previousSelectedIndex >= 0)
		{
			_weaponImages[_previousSelectedIndex].UnHighlight();
		}

		if(index >= 0) _weaponImages[index].Highlight();
		_previousSelectedIndex = index;
    }

	protected float DetermineSelectionAngle()
	{
		Vector2 directionVector;
		if (Owner.Owner.InputComponent.IsUsingGamepad)
		{
			// Gamepad input sets the cursor directly from the stick, scaled to the outer radius.
			// Mouse input adds each frame's delta and clamps the sum to that radius.
			_wheelCursorPosition = Owner.Owner.InputComponent.AnalogStickInput * CursorOuterRadius;
			directionVector = _wheelCursorPosition;
		}
		else
		{ 
			Vector2 mouseDelta = Owner.Owner.InputComponent.MouseDelta;
			_wheelCursorPosition = Vector2.ClampMagnitude(_wheelCursorPosition + mouseDelta, CursorOuterRadius);
			directionVector = _wheelCursorPosition;
		}

		if (directionVector.magnitude < CursorDeadzone)
		{
			return -1;
		}

		directionVector = -directionVector.normalized;

		// The direction is flipped and measured from straight up turned clockwise by half a slice.
		// Adding 180 moves SignedAngle's -180 to 180 range into 0 to 360.
		float selectionAngle = Vector2.SignedAngle(Quaternion.Euler(0, 0, -(180 / _weaponImages.Count)) * Vector2.up, directionVector) + 180f;
		return selectionAngle;
	}

	public void Close()
    {
		if (OnCloseFX != null && OnCloseFX.HasContent())
		{
			OnCloseFX.SpawnFX(this.transform.position, this.transform.rotation, null);
		}

		GameCamera.StopIgnorePlayerCharacterAim(Owner);

		if (Owner)
        {
			AimLineRenderComponent aim = Owner.GetComponent<AimLineRenderComponent>();
			if (aim)
				aim.SetAimTargetEnabled(true, 0);

            if (Owner.Owner && Owner.Owner.InputComponent)
			{
				Owner.Owner.InputComponent.FreezeScreenPosition = false;
			}
        }

		if (_Cursor)
		{
			Destroy(_Cursor.gameObject);
		}

		Destroy(this.gameObject);
	}

    /// <summary>
    /// The pause and back subscriptions are dropped here, so they are removed however the window is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
		if (LevelManager.Instance)
		{
			LevelManager.Instance.OnPause -= Close;
		}

		if(Owner && Owner.Owner != null)
        {
			Owner.Owner.InputComponent.OnPressedBack -= CloseByInput;
		}
    }
}

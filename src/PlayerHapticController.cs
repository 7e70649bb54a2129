/*
 * Drives controller rumble for the local player on each authority update. The strength is the
 * larger of a value mapped from camera screen shake and the fading pulses queued by PlayVibration.
 * Damage, firing, reloading and melee on the assigned character queue those pulses. The result is
 * zeroed while the character is missing or dead, or while the game is paused, loading or in a
 * cutscene. It is then scaled by the vibration option and sent to every motor of each joystick.
 */
#region Using Statements

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

public class PlayerHapticController : ZENMERENNetworkBehaviour
{
	/// <summary>
	/// Scales the vibration slider; for example, a slider value of 10 gives a factor of 1.
	/// </summary>
	protected const float VIBRATION_INTENSITY_SETTING_MULTIPLIER = 0.1f;

	[SerializeField]
	protected float _takeDamageVibrationMax = 15f;

	[SerializeField]
	protected float _takeDamageVibrationMaxDuration = 0.1f;

	[SerializeField]
	protected float _minScreenshakeToVibration = 0.1f;

	[SerializeField]
	protected float _maxScreenshateToVibration = 1f;

	protected List<Vibration> _activeVibes = new List<Vibration>();

	private ZENMERENPlayer _player;

	private CoreEntity _playerCharacter => _player.PlayerCharacter;
	private PlayerInputComponent _inputComponent => _player.InputComponent;

	protected class Vibration
	{
		public float _vibrationStart;
		public float _vibrationEnd;
		public float _vibrationIntensity;

		/// <summary>
		/// Returns -1 once the end time has passed; before that the pulse fades linearly. With
		/// intensity 0.8 over 0.1 s, at 0.025 s the staleness is 0.25 and the result is 0.6.
		/// </summary>
		public float Consume()
		{
			if(Time.time > _vibrationEnd)
			{
				return -1;
			}

			float staleness = (Time.time - _vibrationStart) / (_vibrationEnd - _vibrationStart);

			return (1 - staleness) * _vibrationIntensity;
		}
	}

	protected override void PreStartClient()
	{
		_player = GetComponent<ZENMERENPlayer>();
		_player.OnAssignedPlayerCharacter += AttachScreenshakeListeners;
	}

	private void AttachScreenshakeListeners(CoreEntity playerCharacter)
	{
		playerCharacter.HealthComponent.OnTakeDamageEvent += (TakeDamageDescription description) =>
		{
			// Damage of 7.5 against a maximum of 15 gives half intensity; damage at or above the
			// maximum gives full intensity.
			float multiplier = Mathf.Clamp01(description.Damage.Damage / _takeDamageVibrationMax);
			PlayVibration(new VibrationDescription() { Intensity = multiplier, Duration = _takeDamageVibrationMaxDuration });
		};
		playerCharacter.WeaponManagerComponent.OnFire[0] += () => PlayVibration(playerCharacter.WeaponManagerComponent.DefaultActiveWeapon.WeaponAnimations.OnFireVibration);
		playerCharacter.WeaponManagerComponent.OnReloadStarted[0] += () => PlayVibration(playerCharacter.WeaponManagerComponent.DefaultActiveWeapon.WeaponAnimations.OnFireVibration);
		playerCharacter.WeaponManagerComponent.OnMeleeStarted[0] += () => PlayVibration(playerCharacter.WeaponManagerComponent.DefaultActiveWeapon.WeaponAnimations.OnFireVibration);
	}

	protected override void UpdateAuthority()
	{
		base.UpdateAuthority();

		if(_inputComponent.RewiredPlayerController == null)
		{
			return;
		}

		// Maps shake linearly from the minimum setting to the maximum setting onto 0 to 1. With
		// settings of 0.1 and 1, a shake of 0.55 gives 0.5.
		float vibrationValue = Mathf.Clamp01((GameCamera.CurrentScreenShakeIntensity - _minScreenshakeToVibration) / (_maxScreenshateToVibration - _minScreenshakeToVibration));

		if (_playerCharacter == null
			|| _playerCharacter.HealthComponent.CurrentHealth <= 0
			|| LevelManager.Paused
			|| LoadingScreen.IsVisible
			|| Cutscenes.IsPlaying)
		{
			vibrationValue = 0;
		}
		else
		{
			// Expired pulses are removed in place, and the index steps back so that the element
			// shifted into the freed slot is not skipped.
			for(int index = 0; index < _activeVibes.Count; index++)
			{
				var vibration = _activeVibes[index];
				float pulseIntensity = vibration.Consume();

				if(pulseIntensity < 0)
				{
					_activeVibes.RemoveAt(index);
					index--;
					continue;
				}

				vibrationValue = Mathf.Max(vibrationValue, pulseIntensity);
			}
		}

		vibrationValue *= Options.GetSliderValue(SliderOptions.ControllerVibrationIntensity) * VIBRATION_INTENSITY_SETTING_MULTIPLIER;

		foreach(var joystick in _inputComponent.RewiredPlayerController.controllers.Joysticks)
		{
			if (joystick.supportsVibration)
			{
				for(int i = 0; i < joystick.vibrationMotorCount; i++)
				{
					// A value at or below zero stops the joystick instead of setting a zero level.
					if(vibrationValue <= 0)
					{
						joystick.StopVibration();
					}
					else
					{
						joystick.SetVibration(i, vibrationValue);
					}
				}
			}
		}
	}

	public void PlayVibration(VibrationDescription desc)
	{
		if(!IsLocal || desc.Intensity <= 0)
		{
			return;
		}

		_activeVibes.Add(new Vibration()
		{
			_vibrationStart = Time.time,
			_vibrationEnd = Time.time + desc.Duration,
			_vibrationIntensity = desc.Intensity,
		});
	}
}

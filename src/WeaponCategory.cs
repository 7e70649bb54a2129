/*
 * Holds per-weapon animation, effect and audio settings in a serializable struct edited in the
 * Unity inspector, beside enums classifying weapons, audio, selection slots and UI damage.
 * Inspector attributes link fields: a looping flag picks a single clip or an in/loop/out trio, and
 * legacy FMOD event strings migrate into paired EventReference fields.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Spine.Unity;
using UnityEngine;

[Serializable]
public struct WeaponAnimationClipCollection
{
	/// <summary>
	/// Skin picker whose choices come from the skeleton data in the field named LinkedDataAsset.
	/// </summary>
	[SpineSkin("", "LinkedDataAsset", true, false, true)]
	public string SkinName;
	[Header("Facing")]
	public bool FlipSpriteWhenAiming;
	[Header("Animations")]
	public bool DontPlayHitAnimationsWhileFiring;
	public AnimationClip AimingAnimation;
	public AnimationClip SwitchWeaponAnimation;
	public bool IsMultiNozzle;
	[Header("Firing")]
	public bool LoopingFiringAnimation;
	/// <summary>
	/// When LoopingFiringAnimation is true this single clip is hidden and the in, loop and out
	/// clips below show instead; false shows only this one.
	/// </summary>
	[HideInInspectorIf("LoopingFiringAnimation")]
	public AnimationClip FiringAnimation;
	[HideInInspectorIfNot("LoopingFiringAnimation")]
	public AnimationClip FiringInAnimation;
	[HideInInspectorIfNot("LoopingFiringAnimation")]
	public AnimationClip FiringLoopAnimation;
	[HideInInspectorIfNot("LoopingFiringAnimation")]
	public AnimationClip FiringOutAnimation;
	[Header("Reloading")]
	public bool LoopingReloadAnimation;
	/// <summary>
	/// Reload clips follow the same rule, switched by LoopingReloadAnimation.
	/// </summary>
	[HideInInspectorIf("LoopingReloadAnimation")]
	public AnimationClip ReloadingAnimation;
	[HideInInspectorIfNot("LoopingReloadAnimation")]
	public AnimationClip ReloadInAnimation;
	[HideInInspectorIfNot("LoopingReloadAnimation")]
	public AnimationClip ReloadLoopAnimation;
	[HideInInspectorIfNot("LoopingReloadAnimation")]
	public AnimationClip ReloadOutAnimation;
	[Header("FX")]
	public FXDescription FireFX;
	public FXDescription ReloadFX;
	public FXDescription ReloadStoppedFX;
	public ParticleSystem ContinuousNozzleFX;
	public ParticleSystem CooldownFX;
	public VibrationDescription OnFireVibration;
	public VibrationDescription OnReloadVibration;
	[Header("SFX")]
	public AudioSettings ContinuousAudioSettings;
	/// <summary>
	/// Legacy path string; MigrateTo names the EventReference field its value moves into, and each
	/// later string and reference pair works alike.
	/// </summary>
	[EventRef(MigrateTo = "ContinuousAudioLoopEventReference")]
	public string ContinuousAudioLoopEvent;
	public EventReference ContinuousAudioLoopEventReference;
	[EventRef(MigrateTo = "ContinuousAudioStopEventReference")]
	public string ContinuousAudioStopEvent;
	public EventReference ContinuousAudioStopEventReference;
	[EventRef(MigrateTo = "ContinuousIdleEventReference")]
	public string ContinuousIdleEvent;
	public EventReference ContinuousIdleEventReference;
	[EventRef(MigrateTo = "ContinuousHitEventReference")]
	public string ContinuousHitEvent;
	public EventReference ContinuousHitEventReference;
	[EventRef(MigrateTo = "ContinuousHitStopEventReference")]
	public string ContinuousHitStopEvent;
	public EventReference ContinuousHitStopEventReference;
	public List<VoiceLine> WeaponSpecificVoiceLines;
}

public enum WeaponAudioCategory
{
	/// <summary>
	/// None is -1, so an unset field defaults to GunSmall, the zero value.
	/// </summary>
	None = -1,
	GunSmall = 0,
	GunMedium = 1,
	GunLarge = 2,
	Choppa = 3,
	RokkitSpear = 4,
	TankHammer = 5,
	WeirdboyStaff = 6,
	Grenade = 7
}

public enum WeaponCategory
{
	None = 0,
	Shoota = 1,
	Slugga = 2,
	Boomstikk = 3,
	RokkitLauncha = 4,
	Burna = 5,
	Melee = 6,
	PhysicsProjectile = 7
}

public enum WeaponSelection
{
	Slot_0,
	Slot_1,
	Slot_2,
	MeleeWeapon,
	PhysicsProjectile,
	Custom
}

public enum WeaponUIDamagetype
{
	Physical,
	Explosive,
	Fire,
	Shock,
	Melee
}

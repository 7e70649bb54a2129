/// <summary>
/// Carries the parameters of one weapon action: type, slot, shots fired, a forced flag and
/// fire-rate and reload-time multipliers. The two shorter constructors chain to the full one and
/// leave unset fields at zero or false.
/// </summary>
public struct WeaponAction
{
	/// <summary>
	/// Shared value of type Invalid with every other field at zero.
	/// </summary>
	public static readonly WeaponAction NullAction = new WeaponAction(WeaponActionType.Invalid);

	public int ShotsFired;

	public float FireRateMultiplier;

	public float ReloadTimeMultiplier;

	public int Slot;

	public bool Forced;

	public WeaponActionType ActionType;

	public WeaponAction(WeaponActionType actionType, int slot = 0, int shotsFired = 0, bool forced = false, float fireRateMultiplier = 0f, float reloadTimeMultiplier = 0f)
	{
		ShotsFired = shotsFired;
		FireRateMultiplier = fireRateMultiplier;
		ReloadTimeMultiplier = reloadTimeMultiplier;
		Slot = slot;
		Forced = forced;
		ActionType = actionType;
	}

	/// <summary>
	/// Shots fired and both multipliers stay zero.
	/// </summary>
	public WeaponAction(WeaponActionType actionType, bool forced, int slot = 0)
		: this(actionType, slot, 0, forced)
	{
	}

	/// <summary>
	/// Not forced and no shots fired; only the multipliers are set.
	/// </summary>
	public WeaponAction(WeaponActionType actionType, float fireRateMultiplier, float reloadTimeMultiplier, int slot = 0)
		: this(actionType, slot, 0, false, fireRateMultiplier, reloadTimeMultiplier)
	{
	}
}

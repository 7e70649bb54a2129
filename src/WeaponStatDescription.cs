using System;

/// <summary>
/// A stat shown for a weapon on its info panel.
/// </summary>
[Serializable]
public class WeaponStatDescription
{
}

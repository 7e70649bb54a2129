using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary> Manages all cheats </summary>
public class CheatManager : MonoBehaviour
{
	/// <summary> Damage multiplier while in godmode </summary>
	public const float GODMODE_DAMAGE_MULT = 20f;

	/// <summary> true if our player is invisible </summary>
	public static bool Invisible = false;

	/// <summary> true if our players are invincible </summary>
	public static bool GodMode = false;

	/// <summary> true if health pickup have been changed </summary>
	public static bool ChangedHealthPickupSharing = false;
	/// <summary> true if our players health pickups are shared </summary>
	public static bool SharingHealthPickups = false;
	/// <summary> true if our player(s) should start from the last place they touched a checkpoint </summary>
	public static bool UseStartFromHere = false;
	/// <summary> true if our players are in the screenshot mode </summary>
	public static bool InScreenshotMode = false;

	/// <summary> multiplies how much damage the player should get when hit </summary>
	public static float PlayerDamageMultiplier = 1f;

	#region Asset Referneces
	/// <summary>
	/// Addressable references are loaded on demand rather than held in memory.
	/// </summary>
	public AssetReferenceT<FsmTemplate> FleeTemplate;

	/// <summary> Enemies located in addressables </summary>
	public AssetReferenceGameObject[] Enemies = new AssetReferenceGameObject[9];

	/// <summary> All basic guns available in the game </summary>
	public List<AssetReferenceT<Weapon>> BasicWeapons = new List<AssetReferenceT<Weapon>>();

	/// <summary> addressable referecne template for screenshot menu </summary>
	public AssetReferenceT<FsmTemplate> ScreenshotTemplate;

	#endregion

	/// <summary> Name for the folder where screenshots are saved </summary>
	public const string ScreenshotFolderName = "Screenshots";
	/// <summary> Scale for the screenshot ex: 2 means the screenshot is 200% larger </summary>
	public const int ScreenshotSupersize = 2;
}

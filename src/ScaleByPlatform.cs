/*
 * Multiplies the local scale once, in Start, by scaleMod when the Windows or GOG flag is set; no
 * other flag affects it here.
 */
using UnityEngine;

public class ScaleByPlatform : MonoBehaviour
{
	public bool PS4;
	public bool PS5;
	public bool Xbox;
	public bool XboxOne = true;
	public bool XboxSeriesX = true;
	public bool Switch;
	public bool Windows;
	public bool Steam;
	public bool EpicGames;
	public bool GOG;
	public bool OSX;
	public bool SteamDeck;

	/// <summary>
	/// Applied as a multiplier, so a scale of 1 becomes 1.2.
	/// </summary>
	public float scaleMod = 1.2f;

    private void Start() {
		if (Windows || GOG) {
			transform.localScale *= scaleMod;
        }
	}
}

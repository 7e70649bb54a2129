/*
 * Versus settings asset for King of the Hill: seconds a hill stays active, seconds between hills,
 * and a per-player multiplier.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewVersusSettings", menuName = "Custom/King Of The Hill")]
public class KingOfTheHillSettings : VersusSettings
{
    [Header("King of the Hill specific")] 
    public float TimePerHill = 30f;

    public float TimeInBetweenHills = 5f;

    [Tooltip("This is the multiplier added whenever there are 2 or more players of the same team within the hill area")]
    public float MultiplierPerPlayer = 1.5f;
}

/*
 * Asset type that adds nothing to the WAAAGH rage behaviour it inherits.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Class_BeastSnagga", menuName = "Custom/Character Classes/Beast Snagga")]
public class CharacterClassBeastSnagga : CharacterClassUniversalWaaagh
{
}

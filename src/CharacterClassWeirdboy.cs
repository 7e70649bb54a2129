/*
 * Asset type that adds nothing to the WAAAGH rage behaviour it inherits.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Class_Weirdboy", menuName = "Custom/Character Classes/Weirdboy")]
public class CharacterClassWeirdboy : CharacterClassUniversalWaaagh
{
}

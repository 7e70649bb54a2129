/*
 * Stormboy class that inherits the WAAAGH behaviour and only holds tuning data for other code to
 * read: shoulder-bash FX, speed, graze and final damage, and a jetpack exhaust slot name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Class_Stormboy", menuName = "Custom/Character Classes/Stormboy")]
public class CharacterClassStormboy : CharacterClassUniversalWaaagh
{
    public FXDescription StormboyShoulderBashFX;
    public string JetpackExhaustSlot;
    [Header("Stormboy specific")]
    public float StormboyShoulderBashSpeed = 24f;
    public DamageDescription StormboyShoulderBashGrazeDamage = new DamageDescription();
    public DamageDescription StormboyShoulderBashFinalDamage = new DamageDescription();
}

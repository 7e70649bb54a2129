/*
 * A stat with no event hooks; RegisterPlayerCharacter ignores the character.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GenericStatItem", menuName = "Custom/Stats/Generic stat")]
public class GenericStatItem : StatItem
{
	protected override void RegisterPlayerCharacter(CoreEntity player) { }
}

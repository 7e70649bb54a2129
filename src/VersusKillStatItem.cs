/*
 * Counts kills in versus matches whose mode fits the bitmask filter, where the killer has the
 * player tag, the victim has the kill tag and the team check passes.
 */
using UnityEngine;


using Photon.Pun;

[CreateAssetMenu(fileName = "VersusKillStat", menuName = "Custom/Stats/versus Kill stat")]
public class VersusKillStatItem : KillStatItem 
{
	[SerializeField]
	[BitMask(typeof(VersusMode))]
	private VersusMode _versusModeFilter = VersusMode.Juggernaut;

	protected override void OnKill(CoreEntity source, CoreEntity killedEntity, int weaponHash)
	{
		if (!source || !killedEntity)
			return;

		if (!GameSettings.IsVersus)
			return;

		if (!Bitmask.CompareBitmask(GameSettings.SelectedVersusMode, _versusModeFilter))
			return;

		if (!source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
			return;

		if (!killedEntity.EntityTag.HasTag(_killEntityTag))
			return;

		if (!TeamCheck(source, killedEntity))
			return;

		// An empty weapon list accepts any weapon. Otherwise the weapon hash must match a listed
		// weapon.
		if (_weaponsToCheck.Count == 0 || _weaponsToCheck.Find(weapon => weapon.UniqueHash == weaponHash))
		{
			IncreaseStat();
		}
	}
}

/*
 * Counts versus matches reported through ProfileManager.OnVersusLevelCompleted. Each match must
 * pass the player-tag, level and mode, win, and network filters, in that order, before the stat
 * rises by one.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

[CreateAssetMenu(fileName = "VersusMatchesPlayedStat", menuName = "Custom/Stats/Versus matches played stat")]
public class VersusMatchesPlayedStatItem : StatItem
{
	private CoreEntity _source;

	[SerializeField]
	private NetworkFilter _networkedStatus = NetworkFilter.LocalAndOnline;

	[SerializeField]
	private List<VersusMode> _qualifiedModes = new List<VersusMode>();

	[SerializeField]
	private List<LevelDescription> _qualifiedLevels = new List<LevelDescription>();

	[SerializeField]
	private bool _needsToWinMatch = false;

	public override void Init()
	{
		base.Init();

		ProfileManager.OnVersusLevelCompleted += MatchCompleted;
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
		_source = player.CoreEntity;
	}

	private void MatchCompleted(LevelDescription completedLevel, bool isWinner)
	{
		if (completedLevel == null)
			return;

		// With no character registered yet, the tag filter is skipped.
		if (_source && !_source.EntityTag.HasTag(_playerTag, _playerRequiresAllTags))
			return;

		if (!DidMatchQualify(completedLevel))
			return;

		if (!NeedsToWinCheck(isWinner))
			return;

		if (OnlineCheck())
			IncreaseStat();
	}

	private bool DidMatchQualify(LevelDescription level)
	{
		// An empty list means no restriction, so with both lists empty every level and mode
		// qualifies.
		bool forLevel = _qualifiedLevels.Count == 0 || _qualifiedLevels.Contains(level);
		bool forModus =  _qualifiedModes.Count == 0 || _qualifiedModes.Contains(GameSettings.SelectedVersusMode);

		return forLevel && forModus;
	}

	private bool NeedsToWinCheck(bool isWinner)
	{
		if (!_needsToWinMatch)
			return true;

		return isWinner;
	}

	private bool OnlineCheck()
	{
		// A match counts as online when more players took part than are local. For example, 3
		// players with 2 local is online.
		bool wasOnline = GameManager.PlayerCount > GameManager.LocalPlayerCount;
		bool shouldQualify;
		switch (_networkedStatus)
		{
			case NetworkFilter.Local:
				shouldQualify = !wasOnline;
				break;
			case NetworkFilter.Online:
				shouldQualify = wasOnline;
				break;
			case NetworkFilter.LocalAndOnline:
				shouldQualify = true;
				break;
			// Any other filter value lets the match count.
			default:
				shouldQualify = true;
				break;
		}

		return shouldQualify;
	}

	private void OnDestroy()
	{
		ProfileManager.OnVersusLevelCompleted -= MatchCompleted;
	}
}

/*
 * Adds to the stat whenever the local player gains versus score while the selected mode equals
 * _versusMode.
 */
using UnityEngine;
using Photon.Pun;

[CreateAssetMenuAttribute(fileName = "VersusScoreStat", menuName = "Custom/Stats/Versus score stat")]
public class VersusScoreStatItem : StatItem 
{
	[SerializeField]
	private VersusMode _versusMode = VersusMode.Juggernaut;

    public override void Init()
    {
		base.Init();

        VersusManagerExtension.OnLocalPlayerGainedScore += LocalPlayerGainedScore;
    }

	protected void LocalPlayerGainedScore(int amount)
    {
		// IncreaseStat runs once per point, so a gain of 3 fires OnStatChanged and the platform
		// update three times.
		if (GameSettings.SelectedVersusMode == _versusMode)
			for (int i = 0; i < amount; i++)
				IncreaseStat();
    }

	protected void OnDestroy()
    {
        VersusManagerExtension.OnLocalPlayerGainedScore -= LocalPlayerGainedScore;
    }

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
	}
}

/*
 * Sums currency removals as positive amounts, so a change of -50 or 50 adds 50; no character is
 * needed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CurrencySpentStatItem", menuName = "Custom/Stats/Currency Spent stat")]
public class CurrencySpentStatItem : StatItem
{
	public override void Init()
	{
		base.Init();
		ProfileManager.OnCurrencyRemoved += OnCurrencySpent;
	}

	private void OnCurrencySpent(int currencyChange)
	{
		IncreaseStat(Mathf.Abs(currencyChange));
	}

	protected override void RegisterPlayerCharacter(CoreEntity player)
	{
	}
}

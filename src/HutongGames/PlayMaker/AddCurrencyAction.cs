/*
 * Adds the configured Currency amount to the profile through ProfileManager as soon as the state
 * is entered, then finishes at once.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]

    public class AddCurrencyAction : FsmStateAction
    {
        public FsmInt Currency;
        public override void OnEnter()
        {
            base.OnEnter();
            // Runs on every client.
            ProfileManager.AddCurrency(Currency.Value);
            Finish();
        }

    }
}

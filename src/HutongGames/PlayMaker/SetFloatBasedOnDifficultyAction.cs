/*
 * Six actions copy one of three configured values into Out according to
 * GameSettings.SelectedDifficulty, for float, int, bool, GameObject, Object and FsmVar variables.
 * Each switch maps Easy, Normal and Hard to the matching field, and any other difficulty value
 * falls into the default label shared with Easy. The copy happens once in OnEnter before the
 * action finishes, so a later difficulty change does not update Out until the state is entered
 * again.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker {
	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetFloatBasedOnDifficultyAction : FsmStateAction {
		/// <summary>
		/// Output variable; the three fields below are the per-difficulty sources.
		/// </summary>
		public FsmFloat Out;

		[ActionSection("Values")]
		public FsmFloat Easy;
		public FsmFloat Normal;
		public FsmFloat Hard;

		public override void OnEnter () {
			base.OnEnter();

			// Example: with Normal selected and Easy 1.0, Normal 1.5 and Hard 2.0, Out becomes
			// 1.5.
			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.Value = Easy.Value;
				break;
				case Difficulty.Normal:
				Out.Value = Normal.Value;
				break;
				case Difficulty.Hard:
				Out.Value = Hard.Value;
				break;
			}

			Finish();
		}
	}

	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetIntBasedOnDifficultyAction : FsmStateAction {
		public FsmInt Out;

		[ActionSection("Values")]
		public FsmInt Easy;
		public FsmInt Normal;
		public FsmInt Hard;

		public override void OnEnter () {
			base.OnEnter();

			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.Value = Easy.Value;
				break;
				case Difficulty.Normal:
				Out.Value = Normal.Value;
				break;
				case Difficulty.Hard:
				Out.Value = Hard.Value;
				break;
			}

			Finish();
		}
	}

	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetBoolBasedOnDifficultyAction : FsmStateAction {
		public FsmBool Out;

		[ActionSection("Values")]
		public FsmBool Easy;
		public FsmBool Normal;
		public FsmBool Hard;

		public override void OnEnter () {
			base.OnEnter();

			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.Value = Easy.Value;
				break;
				case Difficulty.Normal:
				Out.Value = Normal.Value;
				break;
				case Difficulty.Hard:
				Out.Value = Hard.Value;
				break;
			}

			Finish();
		}
	}

	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetGameObjectBasedOnDifficultyAction : FsmStateAction {
		/// <summary>
		/// Only the reference is copied into Out; the GameObject itself is not duplicated.
		/// </summary>
		public FsmGameObject Out;

		[ActionSection("Values")]
		public FsmGameObject Easy;
		public FsmGameObject Normal;
		public FsmGameObject Hard;

		public override void OnEnter () {
			base.OnEnter();

			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.Value = Easy.Value;
				break;
				case Difficulty.Normal:
				Out.Value = Normal.Value;
				break;
				case Difficulty.Hard:
				Out.Value = Hard.Value;
				break;
			}

			Finish();
		}
	}

	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetObjectBasedOnDifficultyAction : FsmStateAction {
		public FsmObject Out;

		[ActionSection("Values")]
		public FsmObject Easy;
		public FsmObject Normal;
		public FsmObject Hard;

		public override void OnEnter () {
			base.OnEnter();

			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.Value = Easy.Value;
				break;
				case Difficulty.Normal:
				Out.Value = Normal.Value;
				break;
				case Difficulty.Hard:
				Out.Value = Hard.Value;
				break;
			}

			Finish();
		}
	}

	/// <summary>
	/// Changes a variable based on the selected game difficulty.
	/// </summary>
	[ActionCategory("Difficulty")]
	public class SetVarBasedOnDifficultyAction : FsmStateAction {
		/// <summary>
		/// FsmVar can refer to a variable of any type, so the value is read with GetValue and
		/// written with SetValue instead of through Value.
		/// </summary>
		public FsmVar Out;

		[ActionSection("Values")]
		public FsmVar Easy;
		public FsmVar Normal;
		public FsmVar Hard;

		public override void OnEnter () {
			base.OnEnter();

			switch(GameSettings.SelectedDifficulty)
			{
				case Difficulty.Easy:
				default:
				Out.SetValue(Easy.GetValue());
				break;
				case Difficulty.Normal:
				Out.SetValue(Normal.GetValue());
				break;
				case Difficulty.Hard:
				Out.SetValue(Hard.GetValue());
				break;
			}

			Finish();
		}
	}
}

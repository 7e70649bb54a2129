using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// A pair of inner and outer float variables exposed as a single <see cref="Vector2"/> (x = inner, y = outer).
	/// </summary>
	public class FsmVector2_Ext : NamedVariable
	{
		public FsmFloat Inner;

		public FsmFloat Outer;

		/// <summary>
		/// The pair must have both Inner and Outer assigned, since both are read and written.
		/// </summary>
		public Vector2 Value
		{
			get
			{
				return new Vector2(Inner.Value, Outer.Value);
			}
			set
			{
				Inner.Value = value.x;
				Outer.Value = value.y;
			}
		}
	}
}

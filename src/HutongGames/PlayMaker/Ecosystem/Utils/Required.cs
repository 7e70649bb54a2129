/*
 * Empty PropertyAttribute that serves only as a marker on serialized fields.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	public class Required : PropertyAttribute
	{
		public Required() { }
	}
}

/*
 * Empty attribute that acts only as a marker and carries no data.
 */
using System;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	[AttributeUsage(AttributeTargets.All)]
	public class ShowOptions : Attribute
	{
		public ShowOptions() { }
	}
}

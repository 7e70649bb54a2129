/*
 * Attribute that stores a variable name string in its public field.
 */
using System;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	[AttributeUsage(AttributeTargets.All)]
	public class EventTargetVariable : Attribute
	{
		public string variable;

		public EventTargetVariable(string variable)
		{
			this.variable = variable;
		}
	}
}

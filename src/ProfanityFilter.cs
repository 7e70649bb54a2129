/*
 * FilterText returns the input string unchanged.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProfanityFilter
{
		public static string FilterText (string text)
		{
			return text;
		}
}

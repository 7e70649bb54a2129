/*
 * Attribute that carries a list of toggle names, kept as given in _boolToggle.
 */
using UnityEngine;

public class HideInInspectorIfAttribute : PropertyAttribute
{
	public string[] _boolToggle;

	public HideInInspectorIfAttribute(params string[] boolToggle)
	{
		_boolToggle = boolToggle;
	}
}

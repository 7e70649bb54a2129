/*
 * Attribute that carries a list of toggle names, stored unchanged in _boolToggle.
 */
using UnityEngine;

public class HideInInspectorIfNotAttribute : PropertyAttribute
{
    public string[] _boolToggle;

    public HideInInspectorIfNotAttribute(params string[] boolToggle)
    {
        _boolToggle = boolToggle;
    }
}

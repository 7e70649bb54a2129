using UnityEngine;

/// <summary>
/// Marks a string field as the name of a global transition event of the PlayMakerFSM held in the
/// named field.
/// </summary>
public class FSMGlobalTransitionAttribute : PropertyAttribute
{
    public string FsmFieldName;

    public FSMGlobalTransitionAttribute(string fsmFieldName)
    {
        FsmFieldName = fsmFieldName;
    }
}

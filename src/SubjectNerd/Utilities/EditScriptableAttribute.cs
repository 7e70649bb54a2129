/*
 * Declares an empty Unity PropertyAttribute that marks fields and carries no data.
 */
namespace SubjectNerd.Utilities
{
	using UnityEngine;

	public class EditScriptableAttribute : PropertyAttribute
	{
		
	}
}

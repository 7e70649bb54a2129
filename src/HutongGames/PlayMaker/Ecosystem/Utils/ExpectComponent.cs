/*
 * Attribute recording an expected component Type, with helpers that convert a Type to its
 * assembly-qualified name and back.
 */
using System;
using UnityEngine;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	[AttributeUsage(AttributeTargets.All)]
	public class ExpectComponent : Attribute
	{
		public readonly Type expectedComponentType;
		
		public ExpectComponent(Type type)
		{
			expectedComponentType = type;
		}

		/// <summary>
		/// Type.GetType returns null when the name cannot be resolved.
		/// </summary>
		public static Type GetTypeFromString(string typeString)
		{
			return Type.GetType(typeString);
		}

		public static string GetTypeAsString(Type type)
		{
			return type.AssemblyQualifiedName;
		}
	}
}

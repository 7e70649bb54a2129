/*
 * Serializable data holder pairing an owner selection option with a GameObject, component and
 * expected component type name.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
	[System.Serializable]
	public class Owner
	{
		public OwnerSelectionOptions selection;
		public GameObject gameObject;
		public Component component;
		public string expectedComponentType;
	}
}

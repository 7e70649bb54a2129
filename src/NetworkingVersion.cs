using UnityEngine;


/// <summary>
/// Current game version used for networking.
/// Only players using the same version can connect together in multiplayer games.
/// </summary>
[CreateAssetMenu(menuName = "Custom/Networking Version")]
public class NetworkingVersion : ScriptableObject
{
    private static NetworkingVersion _instance;
	
	public string Version = "EditorVersion";

	public static NetworkingVersion Instance
	{
		get { return Initialize(); }
	}

	/// <summary>
	/// Goes through Instance, so this loads the asset first if nothing has accessed it yet.
	/// </summary>
	public static void UpdateVersionNumber(string newVersion)
	{
		Instance.Version = newVersion;
	}

	/// <summary>
	/// The Unity null check also reloads after the instance was destroyed.
	/// </summary>
	private static NetworkingVersion Initialize()
	{
		if (!_instance)
		{
			_instance = AddressableUtility.InstantiateForceLoad<NetworkingVersion>(ManagerReferences.NetworkingVersionAssetReference);
		}

		return _instance;
	}
}

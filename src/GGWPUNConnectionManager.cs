/*
 * Sets up and drives the Photon connection: region choice, app settings, connecting to the master
 * server, disconnecting, and reacting to disconnects and kicks. The static constructor creates the
 * single instance and registers it for Photon callbacks; the rest is static. Settings are applied
 * once, on the first online connect. The chosen region is written to Photon's settings and to save
 * data whenever it changes, so ChangeRegion takes effect on the next connect.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;

public class GGWPUNConnectionManager : IConnectionCallbacks, IOnEventCallback
{
	private static GGWPUNConnectionManager _instance = null;

	private const string PHOTON_APPID = "00000000-0000-0000-0000-000000000000";

	protected static AvailableRegions _currentRegion;
	public static AvailableRegions CurrentRegion
	{
		get { return _currentRegion; }
		// The setter pushes the region into Photon's fixed-region setting and persists it, so
		// InitializeConnectionSettings restores it later.
		protected set
		{
			_currentRegion = value;
			Photon.Pun.PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = RegionToString(_currentRegion);

			SaveData.SetEnum(SaveDataDefines.SelectedRegion, _currentRegion);
		}
	}

	//These are the region IDs that come from the master server. Used to determine our current server as well as identify
	//  players while using the region character identifier
	protected static readonly Dictionary<string, char> _regionCharacterIdentifiers = new Dictionary<string, char>() {
		{ "eu", 'E' },
		{ "us", 'U' },
		{ "asia", 'A' },
		{ "za", 'Z' },
		{ "sa", 'S' }
	};
	protected static readonly char _failureRegionCharacter = 'L';

	//This is necessary since we cannot change the wrapped enum AvailableRegions in GGWPUNNetworkManager
	//  to a char type. Thus we must have this dictionary to cover
	protected static readonly Dictionary<char, AvailableRegions> _regionCharactersToEnum = new Dictionary<char, AvailableRegions>()
	{
		{ 'E', AvailableRegions.eu },
		{ 'U', AvailableRegions.us },
		{ 'A', AvailableRegions.asia },
		{ 'Z', AvailableRegions.za },
		{ 'S', AvailableRegions.sa }
	};

	protected static bool _init = false;

	protected static int SEND_RATE = 20;
	protected static int SERIALIZATION_RATE = 10;

	/// <summary>
	/// Runs once, on first use of the type, so the callback target and prefab pool are set before
	/// any connect made through this class.
	/// </summary>
	static GGWPUNConnectionManager()
	{
		if(_instance == null)
		{
			_instance = new GGWPUNConnectionManager();
			Photon.Pun.PhotonNetwork.AddCallbackTarget(_instance);
			Photon.Pun.PhotonNetwork.PrefabPool = new AssetReferencePool();
		}
	}

	private GGWPUNConnectionManager()
	{
		GGWPUNCustomTypes.Register();
	}

	public static bool IsInOfflineMode { get { return PhotonNetwork.OfflineMode; } }
	public static bool IsConnected { get { return PhotonNetwork.IsConnectedAndReady; } }


	protected static void InitializeConnectionSettings()
	{
		if(_init)
			return;
		_init = true;

		PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = PHOTON_APPID;
		PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = NetworkingVersion.Instance.Version;

		// Assigning CurrentRegion here saves the region again; on a first run the saved value
		// defaults to best.
		CurrentRegion = SaveData.GetEnum(SaveDataDefines.SelectedRegion, AvailableRegions.best);

		// Both rates are per second: 20 outgoing sends and 10 OnPhotonSerializeView passes.
		PhotonNetwork.SendRate = SEND_RATE;
		PhotonNetwork.SerializationRate = SERIALIZATION_RATE;
		PhotonNetwork.UseAlternativeUdpPorts = true;
		PhotonNetwork.QuickResends = 3;
		PhotonNetwork.CrcCheckEnabled = true;
	}

	public static void TryGoOffline()
	{
		PhotonNetwork.OfflineMode = true;
	}

	public static char GetRegionCharacterIdentifier()
	{
		string regionString = PhotonNetwork.CloudRegion;

		if (string.IsNullOrEmpty(regionString))
		{
			return _failureRegionCharacter;
		}

		// For a fixed region the last two characters of the cloud region string are dropped before
		// the table lookup; for best the string is looked up as it is.
		if (CurrentRegion != AvailableRegions.best)
		{
			regionString = regionString.Substring(0, regionString.Length - 2);
		}

		if (!_regionCharacterIdentifiers.ContainsKey(regionString))
		{
			return _failureRegionCharacter;
		}

		return _regionCharacterIdentifiers[regionString];
	}

	public static IEnumerator ChangeRegion(char regionCharacter)
	{
		// A character not in the table leaves the region unchanged.
		if (_regionCharactersToEnum.ContainsKey(regionCharacter))
		{
			yield return ChangeRegion(_regionCharactersToEnum[regionCharacter]);
		}
	}

	public static IEnumerator ChangeRegion(AvailableRegions newRegion)
	{
		if (newRegion == CurrentRegion)
		{
			yield break;
		}

		// Whether to reconnect is decided before disconnecting, and the old region is kept so a
		// failed reconnect can restore it.
		bool reconnect = PhotonNetwork.IsConnected;

		AvailableRegions cachedRegion = CurrentRegion;
		TryDisconnect();

		// The region is switched only once fully disconnected, because ConnectUsingSettings reads
		// it when connecting.
		yield return new WaitWhile(() => PhotonNetwork.IsConnected);

		CurrentRegion = newRegion;
		
		if(reconnect)
		{
			yield return TryConnectToMasterServer(false, (success) => 
			{
				if(!success)
				{
					// On failure only the stored region is restored; no second connect is
					// attempted.
					CurrentRegion = cachedRegion;
				}
			});
		}
	}

	public static string RegionToString(AvailableRegions region)
	{
		// best maps to an empty string, and any other region maps to its enum name.
		return region == AvailableRegions.best ? "" : region.ToString();
	}

	public static IEnumerator TryConnectToMasterServer(bool offline, UnityAction<bool> onCompleteCLBK)
	{
		PhotonNetwork.OfflineMode = offline;

		if(!offline)
		{
			// we do not initialize photon settings on offline mode, since this may create a connection if done too early
			// just check out photon's connect and join mechanics, it breaks!
			InitializeConnectionSettings();

			PhotonNetwork.ConnectUsingSettings();
		}

		// Polls once per frame; reaching Disconnected first reports false, and reaching
		// ConnectedToMasterServer reports true.
		while(PhotonNetwork.NetworkClientState != ClientState.ConnectedToMasterServer)
		{
			if(PhotonNetwork.NetworkClientState == ClientState.Disconnected)
			{
				onCompleteCLBK?.Invoke(false);
				yield break;
			}
			yield return null;
		}

		onCompleteCLBK?.Invoke(true);
	}

	public static void TryDisconnect()
	{
		if (PhotonNetwork.IsConnected)
		{
			PhotonNetwork.Disconnect();
		}
	}

	public static IEnumerator AuthenticationCheck(UnityAction<bool> resultCallback)
	{
		// Reports success immediately, without any check.
		resultCallback?.Invoke(true);
		yield break;
	}

	public void OnConnected()
	{
		LogVerbose("On Connected");
	}

	public void OnConnectedToMaster()
	{
		LogVerbose("On Connected to master");
	}

	public void OnDisconnected(DisconnectCause cause)
	{
		LogVerbose("On Disconnected: " + cause);

		// destroy room so that it's left when you try to rejoin a network
		GameManager.DestroyGame();

		if(IsInOfflineMode)
		{
			return;
		}

		// A disconnect with no cause, or one caused by either side's own logic, stays where it is;
		// any other cause returns to the main menu with the timeout message.
		switch(cause)
		{
			case DisconnectCause.None:
			case DisconnectCause.DisconnectByServerLogic:
			case DisconnectCause.DisconnectByClientLogic:
				break;

			default:
				GGWPUNLevelLoadManager.ReturnToMainMenu(null, GlobalReferences.ConnectionTimeoutErrorMessage);
				break;
		}
	}

	public void OnEvent(ExitGames.Client.Photon.EventData photonEvent)
	{
		// Only an event with code 203 raised by the current room's master client is acted on; the
		// same code from anyone else is ignored.
		if (photonEvent.Code == 203 && PhotonNetwork.CurrentRoom != null && photonEvent.Sender == PhotonNetwork.CurrentRoom.MasterClientId)
		{
			// disconnect & quit to menu
			PhotonNetwork.Disconnect();

			GGWPUNLevelLoadManager.ReturnToMainMenu(null, GlobalReferences.KickedByHostFailMessage);
		}
	}

	public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
	{
		LogVerbose("On custom authentication response");
	}

	public void OnCustomAuthenticationFailed(string debugMessage)
	{
		LogVerbose("On custom authentication failed");
	}

	public void OnRegionListReceived(RegionHandler regionHandler)
	{
		LogVerbose("On Region list received");
	}

	private static void LogVerbose(string message)
	{
	}
}

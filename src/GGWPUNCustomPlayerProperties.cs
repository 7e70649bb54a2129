/*
 * Reads and writes flags stored as Photon custom player properties, keyed by the enum value's
 * name, and uses them as a barrier between the master client and the other players. In
 * SyncProperty a non-master player sets a flag and waits for the master. The master waits for all
 * the other players before setting its own flag, so every player leaves the wait after the
 * master's change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

using ExitGames.Client.Photon;

using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class GGWPUNCustomPlayerProperties
{
	public static void InitCustomPlayerProperties()
	{
		SetProperty(CustomPlayerProperty.FINISHED_LOADING, false);
		SetProperty(CustomPlayerProperty.CLEANING_INSTANTIATE_OBJECTS, false);
		SetProperty(CustomPlayerProperty.PREPARING_CUTSCENE, false);
		SetProperty(CustomPlayerProperty.CUTSCENE_PLAYING, false);
		SetProperty(CustomPlayerProperty.SKIP_CUTSCENE_VOTE, false);
		SetProperty(CustomPlayerProperty.WAITING_TO_LOAD_LEVEL, false);
	}


	public static T GetProperty<T>(CustomPlayerProperty key, T defaultValue, Player player = null)
	{
		var castPlayer = player ?? PhotonNetwork.LocalPlayer;
		if (castPlayer.CustomProperties.ContainsKey(key.ToString()))
		{
			// The cast throws if the stored value is not of type T; a missing key logs a warning
			// and returns defaultValue.
			return (T) castPlayer.CustomProperties[key.ToString()];
		}

		Debug.LogWarning("GGWPUNCustomPlayerProperties :: Failed to retrieve " + key.ToString() + " from player " + castPlayer.ActorNumber);
		return defaultValue;
	}

	public static int GetPropertyCount(CustomPlayerProperty property, bool value)
	{
		int count = 0;
		if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.Players != null)
		{
			foreach (KeyValuePair<int, Player> entry in PhotonNetwork.CurrentRoom.Players)
			{
				// Passing !value as the default keeps players without the property out of the
				// count: with four players, three true and one unset, counting true gives 3.
				if (GetProperty(property, !value, entry.Value) == value)
				{
					count++;
				}
			}

		}

		return count;
	}

	public static void SetProperty(CustomPlayerProperty key, object value)
	{
		ExitGames.Client.Photon.Hashtable propertyHash = PhotonNetwork.LocalPlayer.CustomProperties;
		propertyHash[key.ToString()] = value;

		PhotonNetwork.LocalPlayer.SetCustomProperties(propertyHash);

		if (PhotonNetwork.IsConnected)
		{
			// Sends the property change right away instead of waiting for the next send tick.
			PhotonNetwork.SendAllOutgoingCommands();
		}
	}

	public static bool AllConnectionsExceptPlayerProperty(CustomPlayerProperty property, bool compare, Player exceptPlayer)
	{
		if (!PhotonNetwork.InRoom)
		{
			return true;
		}

		foreach (KeyValuePair<int, Player> entry in PhotonNetwork.CurrentRoom.Players)
		{
			// A missing property reads as !compare, so it counts as not matching.
			if (entry.Value != exceptPlayer && GetProperty(property, !compare, entry.Value) != compare)
			{
				return false;
			}
		}
		
		return true;
	}

	public static bool AllConnectionsProperty(CustomPlayerProperty property, bool compare)
	{
		if (!PhotonNetwork.InRoom)
		{
			return true;
		}

		foreach (KeyValuePair<int, Player> entry in PhotonNetwork.CurrentRoom.Players)
		{
			if (GetProperty(property, !compare, entry.Value) != compare)
			{
				return false;
			}
		}
		
		return true;
	}


	public static IEnumerator SyncProperty(CustomPlayerProperty property, bool value, bool networkSync, Func<bool> breakCoroutine = null)
	{
		if (PhotonNetwork.IsMasterClient)
		{
			yield return new WaitUntil(() => AllConnectionsExceptPlayerProperty(property, value, PhotonNetwork.MasterClient) || !networkSync || (breakCoroutine != null && breakCoroutine()));

			// If the break condition ended the wait, the master returns without setting its flag.
			if (breakCoroutine != null && breakCoroutine())
				yield break;

			SetProperty(property, value);
		}
		else
		{
			SetProperty(property, value);

			// A master that lacks the key reads as false, so a wait for false ends at once.
			yield return new WaitUntil(() => GetProperty(property, false, PhotonNetwork.MasterClient) == value || !networkSync || (breakCoroutine != null && breakCoroutine()));
		}
	}
}

using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

//** NOTE: This script should be attached to a prefab that is not placed natively in a unity scene (i.e. Player One, Player Two etc.). Instead the scene
//** should be bootstrapped with these various prefabs instantiated at runtime.
public class ZENMERENPlayer : ZENMERENNetworkBehaviour
{
    /// <summary>
    /// Per-player network object that holds the name, ready state and assigned character, and
    /// registers itself with the game and level managers.
    /// </summary>
    public PlayerInputComponent InputComponent { get; private set; }
    public PlayerLoadoutManager Loadout { get; private set; }

    //Entity
    public CoreEntity PlayerCharacter { get; private set; } //NOTE: In the future the player may need more than one entity when playing co-op

    #region Events

    //Opponent Lost
    public delegate void OnPlayerLostEvent(ZENMERENPlayer player);
    [Header("Events")]
    public OnPlayerLostEvent OnPlayerCharacterDied;

    //Opponent Assigned - Players will receive this event when 
    public delegate void OnAssignedPlayerCharacterEvent(CoreEntity playerCharacter);
    public OnAssignedPlayerCharacterEvent OnAssignedPlayerCharacter;
    #endregion

    #region Properties

    public string PlayerName { get; private set; } = "Not Assigned";
    public int LocalPlayerIndex; //Player instances may need to know their local index
    public int PlayerIndex;


    public bool Ready = false;
    public delegate void OnReadyEvent(bool ready);
    public OnReadyEvent OnReady;

    public delegate void OnChangeNameEvent(string newName);
    public OnChangeNameEvent OnChangeName;

    [HideInInspector] public ulong AttachedLoggedInUserAccountId;
    [HideInInspector] public string AttachedLoggedInUserUserName;
    #endregion

    #region General

    protected override void PreStartClient()
    {
        base.PreStartClient();
        InputComponent = GetComponent<PlayerInputComponent>();
        Loadout = GetComponent<PlayerLoadoutManager>();

        // Registered before the name is set, so the manager may see the default name for a moment.
        GameManager.RegisterPlayer(this);

        //Initialize Player
        string initialName = "Player " + (PlayerIndex + 1);
        // The instantiation data's first element is the name, as written by CreateInitData.
        if (!GGWPUNConnectionManager.IsInOfflineMode && photonView.InstantiationData != null)
        {
            initialName = (string)photonView.InstantiationData[0];
        }
        // Called directly rather than sent as an RPC, so each client names its own copy from the
        // same data.
        RPCSetName(initialName);
        // The player object must survive scene loads because the room keeps it across levels.
        DontDestroyOnLoad(gameObject);

        //Initialize Player Room Behaviors
        GGWPUNRoomManager.Instance.OnPlayerJoinedRoomEvent += RoomStateChanged;
        GGWPUNRoomManager.Instance.OnPlayerLeftRoomEvent += RoomStateChanged;
    }

    protected void RoomStateChanged(Photon.Realtime.Player player)
    {
        //Reset Ready state if the master client moves the room to a new scene
        if (PhotonNetwork.IsMasterClient)
        {
            SetReady(false);
        }
    }

    //Set player character name locally and send to remote's
    protected void SetName(string newName)
    {
        if (IsLocal)
        {
            RPC("RPCSetName", newName);
        }
    }

    //Remote implementation
    [PunRPC]
    protected void RPCSetName(string playername)
    {
        PlayerName = playername;
        name = "[Player] " + PlayerName;

        OnChangeName?.Invoke(PlayerName);
    }


    #endregion

    #region Unity Events

    private void OnDestroy()
    {
        GameManager.UnregisterPlayer(this);

        // These must mirror the subscriptions in PreStartClient, or the room manager keeps calling
        // into a destroyed object.
        GGWPUNRoomManager.Instance.OnPlayerJoinedRoomEvent -= RoomStateChanged;
        GGWPUNRoomManager.Instance.OnPlayerLeftRoomEvent -= RoomStateChanged;

        if (PlayerCharacter)
        {
            LevelManager.UnregisterPlayerCharacter(PlayerCharacter);
        }
    }

    #endregion

    #region RPCs

    public void AssignPlayerCharacter(CoreEntity newCharacter)
    {
        // Buffered so that players who join later also receive the assignment.
        RPCBuffered("RPCAssignPlayerCharacter", newCharacter);
    }

    //Remote Implementation of AssignPlayerCharacter
    [PunRPC]
    void RPCAssignPlayerCharacter(CoreEntity newCharacter)
    {
        PlayerCharacter = newCharacter;

        LevelManager.RegisterPlayerCharacter(newCharacter);
        OnAssignedPlayerCharacter?.Invoke(newCharacter);

        // The handler is added on every assignment, and it clears PlayerCharacter before raising
        // the died event.
        PlayerCharacter.HealthComponent.OnDeathEvent += delegate (HealthComponent context, CoreEntity source, EDamageType killingDamageType) {
            LevelManager.UnregisterPlayerCharacter(context.CoreEntity);

            PlayerCharacter = null;
            OnPlayerCharacterDied?.Invoke(this);
        };
    }

    public void SetReady(bool ready)
    {
        RPCBuffered("RPCSetReady", ready);
    }

    //Remote Implementation of SetReady
    [PunRPC]
    protected void RPCSetReady(bool ready)
    {
        Ready = ready;

        OnReady?.Invoke(ready);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// The order here must match the read of index 0 in PreStartClient.
    /// </summary>
    public static object[] CreateInitData(string playerName, bool hasPlayerCharacter)
    {
        return new object[] { playerName, hasPlayerCharacter };
    }

    #endregion
}

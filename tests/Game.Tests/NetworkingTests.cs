using System;
using System.Collections;
using System.Reflection;
using ExitGames.Client.Photon;
using I2.Loc;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Issue 15: connecting, rooms, the room list, hot-join and kick, invites and networked spawning, run through the
/// game's networking classes on the Photon stand-in.
/// </summary>
public class NetworkingTests : GameTest
{
    private const string PlayerGuid = "PlayerPrefab";

    private readonly GlobalReferences _globals;
    private GameObject _prefabHolder;

    /// <summary>
    /// The assets the networking code loads: ManagerReferences from Resources, the rest from Addressables, with
    /// prefabs holding the components the code looks up.
    /// </summary>
    public NetworkingTests()
    {
        ManagerReferences managerReferences = ScriptableObject.CreateInstance<ManagerReferences>();
        foreach (FieldInfo field in typeof(ManagerReferences).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            field.SetValue(managerReferences, Activator.CreateInstance(field.FieldType, field.FieldType.GetGenericArguments()[0].Name));
        }
        ResourcesStandIn.Register("ManagerReferences", managerReferences);

        StatManager stats = ScriptableObject.CreateInstance<StatManager>();
        Set(stats, "_stats", new System.Collections.Generic.List<StatItem>());
        AddressablesStandIn.Register("StatManager", stats);
        // The pool keeps the prefabs it loaded; each test has its own.
        PhotonNetwork.PrefabPool = new AssetReferencePool();

        NetworkingVersion version = ScriptableObject.CreateInstance<NetworkingVersion>();
        version.Version = "net-test";
        AddressablesStandIn.Register("NetworkingVersion", version);

        GameObject player = Prefab("Player");
        player.AddComponent<PhotonView>().AssetReferenceGuid = PlayerGuid;
        player.AddComponent<ZENMERENPlayer>();
        AddressablesStandIn.Register(PlayerGuid, player);

        GameObject canvas = Prefab("Canvas");
        canvas.AddComponent<Canvas>();

        GameObject messageBox = Prefab("MessageBox");
        Set(messageBox.AddComponent<MessageBox>(), "_messageBody", messageBox.AddComponent<Localize>());
        messageBox.GetComponent<MessageBox>().WindowStackPriority = 10;

        _globals = ScriptableObject.CreateInstance<GlobalReferences>();
        Set(_globals, "_gameManagerPrefab", Prefab("GameManager").AddComponent<GameManager>());
        Set(_globals, "_playerToSpawn", player.GetComponent<ZENMERENPlayer>());
        Set(_globals, "_canvasPrefab", canvas.GetComponent<Canvas>());
        Set(_globals, "_defaultMessageBoxPrefab", messageBox.GetComponent<MessageBox>());
        Set(_globals, "_defaultMainMenuWindow", Prefab("MainMenuWindow").AddComponent<MainMenuUIWindow>());
        Set(_globals, "_kickedByHostFailMessage", Message("kicked"));
        Set(_globals, "_connectionTimeoutErrorMessage", Message("timeout"));
        Set(_globals, "_genericConnectionFailMessage", Message("failed"));
        Set(_globals, "_roomFullErrorMessage", Message("full"));
        AddressablesStandIn.Register("GlobalReferences", _globals);

        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        Set(levels, "_campaignLevels", new System.Collections.Generic.List<LevelDescription> { Level("Campaign1") });
        Set(levels, "_versusLevels", new System.Collections.Generic.List<LevelDescription> { Level("Versus1") });
        Set(levels, "_mainMenuScene", new SceneReference("MainMenu"));
        AddressablesStandIn.Register("LevelCollection", levels);
        AddressablesStandIn.RegisterScene("MainMenu", "MainMenu");

        SceneManagerStandIn.NameActiveScene("MainMenu");
        GameSettings.IsVersus = false;
        GameSettings.SelectedCampaignLevel = LevelCollection.CampaignLevels[0];
    }

    // ---- Job 1: connection and region ----

    [Fact]
    public void ConnectingReachesTheMasterServerWithTheGamesSettings()
    {
        bool? connected = null;
        Run(GGWPUNConnectionManager.TryConnectToMasterServer(false, success => connected = success), 10);

        Assert.True(connected);
        Assert.True(GGWPUNConnectionManager.IsConnected);
        Assert.Equal("00000000-0000-0000-0000-000000000000", PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime);
        Assert.Equal("net-test", PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion);
    }

    [Fact]
    public void BeingKickedReturnsToTheMainMenuWithTheKickedMessage()
    {
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "Room"), null), 20);

        // The close-connection event as the host sends it, here to this client itself.
        PhotonNetwork.CloseConnection(PhotonNetwork.LocalPlayer);
        EngineLoop.RunFrames(10);

        Assert.False(PhotonNetwork.IsConnected);
        Assert.Equal("kicked", OpenMessage());
    }

    // ---- Job 2: rooms ----

    [Fact]
    public void CreatingARoomMakesTheGameAndSpawnsTheLocalPlayer()
    {
        bool? created = null;
        Run(GGWPUNRoomManager.TryCreateRoom(false, true, new ZENMERENRoomProperties(false, true, "My room"), success => created = success), 20);

        Assert.True(created);
        Assert.True(GameManager.Initialized);
        Assert.Equal(1, GameManager.PlayerCount);
        Assert.Equal(GGWPUNRoomManager.ROOMKEY_LENGTH, PhotonNetwork.CurrentRoom.Name.Length);
        Assert.Equal("My room", GGWPUNRoomManager.GetCustomProperty<string>("C0"));
        Assert.True(GGWPUNRoomManager.IsInLobby);
    }

    // ---- Shared ----

    private static LevelDescription Level(string id)
    {
        AddressablesStandIn.RegisterScene(id, id);
        return new LevelDescription { UniqueID = id, DevOnly = false, Scene = new SceneReference(id) };
    }

    private static string OpenMessage()
    {
        MessageBox box = UnityEngine.Object.FindObjectOfType<MessageBox>();
        return box == null ? null : box.MessageBody.Term;
    }

    private static MessageBoxDescriptionOneOption Message(string term)
    {
        return new MessageBoxDescriptionOneOption { Title = new LocalizedString(term), Message = new LocalizedString(term), Confirm = new LocalizedString("ok") };
    }

    // Runs a coroutine of the game on a host object for up to the given number of frames, until it ends.
    private static void Run(IEnumerator routine, int frames)
    {
        bool done = false;
        new GameObject("Runner").AddComponent<CoroutineHost>().StartCoroutine(Wrap(routine, () => done = true));
        for (int i = 0; i < frames && !done; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(done, "the coroutine did not end within " + frames + " frames");
    }

    private static IEnumerator Wrap(IEnumerator routine, Action done)
    {
        yield return routine;
        done();
    }

    private class CoroutineHost : MonoBehaviour
    {
    }

    // A prefab asset: active itself but kept under an inactive holder, so it neither runs nor is found in the scene.
    private GameObject Prefab(string name)
    {
        if (_prefabHolder == null)
        {
            _prefabHolder = new GameObject("Prefabs");
            _prefabHolder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_prefabHolder);
        }
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(_prefabHolder.transform);
        return prefab;
    }

    // Sets a serialized field, as the engine does when it loads an asset.
    private static void Set(object target, string name, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }
}

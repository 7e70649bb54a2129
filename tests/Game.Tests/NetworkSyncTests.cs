/*
 * Checks that a networked object's observed components and FSM state pass from the instance this
 * client owns to the copy that a remote guest's client holds. Before each test, the constructor
 * registers the assets a room needs, names the main menu scene, creates an online room and adds
 * one remote guest. Each test builds a prefab through NetworkedPrefab and instantiates it with
 * GGWPUNUtility.PUNInstantiate. It makes the guest's copy through Copy, changes the owned
 * instance, then runs engine frames until the copy shows the change or the frame budget runs out.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Pun2;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Observed views and RPCs of networked objects. An object this client instantiates in an online room
/// writes its observed components each serialization tick; the copy a remote player's client holds of it reads them
/// and runs the RPCs that reach that player.
/// </summary>
public class NetworkSyncTests : GameTest
{
    /// <summary>
    /// Key passed to RoomAssets for the player prefab that the room spawns.
    /// </summary>
    private const string PlayerGuid = "PlayerPrefab";

    /// <summary>
    /// The remote player added in the constructor; Copy makes every copy on this player's client.
    /// </summary>
    private Player _guest;

    public NetworkSyncTests()
    {
        // The registrations outlive a single test, so clearing them first leaves only the ones
        // made below.
        AddressablesStandIn.Clear();
        Program.RegisterAssets();
        NetworkingVersion version = ScriptableObject.CreateInstance<NetworkingVersion>();
        version.Version = "sync-test";
        AddressablesStandIn.Register("NetworkingVersion", version);
        GlobalReferences globals = ScriptableObject.CreateInstance<GlobalReferences>();
        RoomAssets(globals, PlayerGuid);
        AddressablesStandIn.Register("GlobalReferences", globals);
        AddressablesStandIn.RegisterScene("Campaign1", "Campaign1");
        LevelCollection levels = ScriptableObject.CreateInstance<LevelCollection>();
        SetField(levels, "_campaignLevels", new System.Collections.Generic.List<LevelDescription> { new LevelDescription { UniqueID = "Campaign1", DevOnly = false, Scene = new SceneReference("Campaign1") } });
        SetField(levels, "_versusLevels", new System.Collections.Generic.List<LevelDescription>());
        SetField(levels, "_mainMenuScene", new SceneReference("MainMenu"));
        AddressablesStandIn.Register("LevelCollection", levels);
        new GameObject("InputManager").AddComponent<Rewired.InputManager>();
        SceneManagerStandIn.NameActiveScene("MainMenu");
        GameSettings.IsVersus = false;
        GameSettings.SelectedCampaignLevel = LevelCollection.CampaignLevels[0];

        // The room is created before the guest is added, so this client is the one already in it;
        // the two frames let the guest's join settle before a test instantiates anything.
        CreateRoom(false, new ZENMERENRoomProperties(false, true, "Room"));
        _guest = PhotonNetworkStandIn.AddRemotePlayer("Guest");
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void TheOwnersPositionAndVelocityReachTheGuestsCopyWhichMovesThere()
    {
        GameObject prefab = NetworkedPrefab("Mover");
        ZENMERENTransformView view = prefab.AddComponent<ZENMERENTransformView>();
        prefab.GetComponent<PhotonView>().ObservedComponents = new System.Collections.Generic.List<Component> { view };
        // Spawned at (1, 2) so that the later move to (5, 6) is a change the copy can only learn
        // from the owner.
        ZENMERENTransformView owned = GGWPUNUtility.PUNInstantiate(view, new Vector3(1f, 2f, 0f), Quaternion.identity);
        ZENMERENTransformView copy = Copy(owned);
        // The velocity a moving subclass (PhysicsComponent) keeps.
        SetField(owned, "_velocity", new Vector2(3f, -1f));

        owned.transform.position = new Vector3(5f, 6f, 0f);
        // Runs frames until the copy's position, compared in two dimensions, equals the owner's,
        // for at most 100 frames.
        RunUntil(() => (Vector2)copy.transform.position == new Vector2(5f, 6f), 100);

        Assert.True(owned.IsLocal);
        Assert.False(copy.IsLocal);
        Assert.Equal(new Vector2(5f, 6f), (Vector2)owned.transform.position);
        // The velocity was set only on the owned instance, so a matching (3, -1) on the copy must
        // have come through the observed stream.
        Assert.Equal(new Vector2(3f, -1f), GetField<Vector2>(copy, "_velocity"));
    }

    [Theory]
    [InlineData(true, 90f)]
    [InlineData(false, 0f)]
    public void TheRotationRidesWithThePositionOnlyWhenSynced(bool syncRotation, float copyAngle)
    {
        GameObject prefab = NetworkedPrefab("Spinner");
        ZENMERENTransformView view = prefab.AddComponent<ZENMERENTransformView>();
        // Both cases turn the owner 90 degrees about z; the copy is expected to follow only with
        // SyncRotation on, and otherwise to keep its spawn angle of 0.
        view.SyncRotation = syncRotation;
        prefab.GetComponent<PhotonView>().ObservedComponents = new System.Collections.Generic.List<Component> { view };
        ZENMERENTransformView owned = GGWPUNUtility.PUNInstantiate(view);
        ZENMERENTransformView copy = Copy(owned);

        owned.transform.SetPositionAndRotation(new Vector3(2f, -4f, 0f), Quaternion.Euler(0f, 0f, 90f));
        RunUntil(() => (Vector2)copy.transform.position == new Vector2(2f, -4f), 100);
        // Ten more frames after the position arrives give a rotation sent with it time to apply,
        // so the unsynced case cannot pass just by being checked early.
        EngineLoop.RunFrames(10);

        // Compared to three decimal places, since Euler angles read back from a quaternion are not
        // exact.
        Assert.Equal(copyAngle, copy.transform.rotation.eulerAngles.z, 3);
    }

    [Fact]
    public void ATeleportIsRelayedToTheGuestsCopyAndNotSentBackFromIt()
    {
        GameObject prefab = NetworkedPrefab("Teleporter");
        // The Rigidbody2D is what the frame-start probe reads, so the copy's arrival is seen
        // through its physics position.
        prefab.AddComponent<Rigidbody2D>();
        ZENMERENTransformView view = prefab.AddComponent<ZENMERENTransformView>();
        ZENMERENTransformView owned = GGWPUNUtility.PUNInstantiate(view);
        ZENMERENTransformView copy = Copy(owned);
        // A non-zero velocity on the copy lets the test check that the teleport resets it to zero.
        SetField(copy, "_velocity", new Vector2(4f, 4f));
        // Where the copy is as each frame's messages have been handed out, before its own steps move it on.
        System.Collections.Generic.List<Vector2> arrived = new System.Collections.Generic.List<Vector2>();
        System.Action look = () => arrived.Add(copy.GetComponent<Rigidbody2D>().position);
        // Hooked to frame start, so a position the copy holds only until its own steps move it on
        // is still recorded.
        EngineLoop.FrameStarted += look;
        int errors = 0;
        // Counts every error or exception logged while the teleport propagates; any one of them
        // fails the test.
        Application.LogCallback onLog = (message, stackTrace, type) => errors += type == LogType.Error || type == LogType.Exception ? 1 : 0;
        Application.logMessageReceived += onLog;

        // The copy must pass through (-7, 3) at some frame start within the next three frames.
        owned.Teleport(new Vector2(-7f, 3f), true);
        EngineLoop.RunFrames(3);
        Application.logMessageReceived -= onLog;
        EngineLoop.FrameStarted -= look;

        Assert.Contains(new Vector2(-7f, 3f), arrived);
        Assert.Equal(Vector2.zero, GetField<Vector2>(copy, "_velocity"));
        Assert.Equal(0, errors);
    }

    [Fact]
    public void TheOwnersAnimatorStateReachesTheGuestsFrozenCopy()
    {
        GameObject prefab = NetworkedPrefab("Animated");
        prefab.AddComponent<Animator>();
        AnimatorNetworkSync sync = prefab.AddComponent<AnimatorNetworkSync>();
        prefab.GetComponent<PhotonView>().ObservedComponents = new System.Collections.Generic.List<Component> { sync };
        AnimatorNetworkSync owned = GGWPUNUtility.PUNInstantiate(sync);
        AnimatorNetworkSync copy = Copy(owned);
        // The state hash that Animator reports as shortNameHash, and that the copy is expected to
        // store in _animationHash.
        int attack = Animator.StringToHash("Attack");

        owned.GetComponent<Animator>().Play(attack, 0, 0f);
        // Polls the copy's layer 0 state for up to 100 frames until it is the owner's Attack
        // state.
        RunUntil(() => copy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash == attack, 100);

        Assert.Equal(1f, owned.GetComponent<Animator>().speed);
        // The owner keeps normal speed, while the copy's Animator stands at speed 0, so it only
        // shows states the owner sends.
        Assert.Equal(0f, copy.GetComponent<Animator>().speed);
        Assert.Equal(attack, GetField<int>(copy, "_animationHash"));
    }

    [Fact]
    public void TheMastersFsmStateIsSetOnTheGuestsCopy()
    {
        SyncFSM owned = FsmPrefabInstance();
        SyncFSM copy = Copy(owned);
        // Two frames let both machines enter their start state, Closed, before the owner changes
        // state.
        EngineLoop.RunFrames(2);

        owned.Fsm.SetState("Open");
        RunUntil(() => copy.Fsm.ActiveStateName == "Open", 100);

        Assert.Equal("Open", owned.Fsm.ActiveStateName);
    }

    [Fact]
    public void StateChangesArrivingCloseTogetherAreAppliedInTurnOnTheCopy()
    {
        SyncFSM owned = FsmPrefabInstance();
        SyncFSM copy = Copy(owned);
        // The record starts with the copy's current state; the loop below adds a name only when it
        // differs from the last one, so a state held for many frames counts once.
        System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string> { copy.Fsm.ActiveStateName };

        owned.Fsm.SetState("Open");
        // A single frame between the two changes makes them arrive close together; the copy is
        // expected to pass through Open before Closed rather than jump straight to the last one.
        EngineLoop.RunFrame();
        owned.Fsm.SetState("Closed");
        // Gives both changes up to 150 frames to be applied on the copy.
        for (int i = 0; i < 150; i++)
        {
            EngineLoop.RunFrame();
            if (copy.Fsm.ActiveStateName != seen[seen.Count - 1])
                seen.Add(copy.Fsm.ActiveStateName);
        }

        // Closed is the start state, followed by Open and Closed in the order the owner set them.
        Assert.Equal(new[] { "Closed", "Open", "Closed" }, seen);
    }

    // A machine with a closed and an open state, synced by SyncFSM, instantiated by this client.
    private static SyncFSM FsmPrefabInstance()
    {
        GameObject prefab = NetworkedPrefab("Machine");
        prefab.AddComponent<PlayMakerPhotonGameObjectProxy>();
        Fsm fsm = prefab.AddComponent<PlayMakerFSM>().Fsm;
        // Two states with Closed as the start, so that setting Open is a change the copy can be
        // seen to take.
        fsm.States = new[] { new FsmState(fsm) { Name = "Closed" }, new FsmState(fsm) { Name = "Open" } };
        fsm.StartState = "Closed";
        SyncFSM sync = prefab.AddComponent<SyncFSM>();
        sync.DisableFsmOnNonMasterClient = false;
        return GGWPUNUtility.PUNInstantiate(sync);
    }

    // A prefab with its view, registered in Addressables under its name as the game's prefab pool loads it.
    private static GameObject NetworkedPrefab(string name)
    {
        GameObject prefab = Prefab(name);
        // The view's AssetReferenceGuid is the same key the prefab is registered under below.
        prefab.AddComponent<PhotonView>().AssetReferenceGuid = name;
        AddressablesStandIn.Register(name, prefab);
        return prefab;
    }

    // The copy the guest's client makes of the object, started.
    private T Copy<T>(T owned) where T : Component
    {
        // The guest's copy is made from the owned object's PhotonView, and one frame runs so its
        // components start before the test changes the owner.
        T copy = PhotonNetworkStandIn.InstantiateOnRemoteClient(_guest, owned.GetComponent<PhotonView>()).GetComponent<T>();
        EngineLoop.RunFrame();
        return copy;
    }
}

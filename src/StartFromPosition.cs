using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Started from Awake, so Init must run in the same frame the component is added, or the coroutine
/// reads the inspector values. The object survives the scene change so the loading coroutine keeps
/// running.
/// </summary>
public class StartFromPosition : MonoBehaviour
{
    public Vector2 Pos = Vector2.zero;
    public string SceneToLoadPath = "";
    public SceneAutoloadStyle SceneAutoloadStyle;

    protected bool _hasCutscene = false;

    public void Awake()
    {
        StartCoroutine(DoLoading());
        DontDestroyOnLoad(gameObject);
    }

    public void Init(Vector2 pos, string scenePath, SceneAutoloadStyle style)
    {
        this.Pos = pos;
        this.SceneToLoadPath = scenePath;
        this.SceneAutoloadStyle = style;
    }

    public IEnumerator DoLoading()
    {
        //Wait until level is loaded
        yield return new WaitUntil(() => GGWPUNLevelLoadManager.LoadingLevel);

        bool roomCreationSuccess = false;

        //Wait until main menu
        yield return new WaitUntil(() => UIWindow.GetTopLevelWindow() is MainMenuUIWindow);

        //Create room

        yield return StartCoroutine(GGWPUNRoomManager.TryCreateRoom(true, false, new ZENMERENRoomProperties(), (createSuccess) =>
        {
            // OpenLevel runs only on a successful create; on failure the coroutine stops and the
            // level never loads.
            if (createSuccess)
            {
                OpenLevel(createSuccess);
                roomCreationSuccess=true;
            }
        }));

        if (!roomCreationSuccess)
        {
            yield break;
        }

        //Wait until Characters are loaded
        yield return new WaitUntil(() => GameManager.Players[0]!=null );
        // Index 0 is read, so Players must already hold at least one slot.
        yield return new WaitUntil(() => LevelManager.PlayerCharacters.Count>0 );

        //Reset our checkpoint
        Checkpoint.LastActivatedCheckpointID = 0;


        //Check if is in pre-level cutscene
        yield return new WaitUntil(() => !_hasCutscene || (_hasCutscene && Cutscenes.IsPlaying ));
        Cutscenes.EndCutscene();
    }

    //Used to bypass cutscenes when clicking on checkpoints from main menu
    public IEnumerator SpawnAndTeleportPlayerCharacters()
    {
        //Wait until level is loaded
        yield return new WaitUntil(() => GGWPUNLevelLoadManager.LoadingLevel);

        // Wait until level has finished loading
        yield return new WaitUntil(() => !GGWPUNLevelLoadManager.LoadingLevel);
        
        //Wait until Player characters are loaded
        yield return new WaitUntil(() => LevelManager.PlayerCharacters.Count>0 );

        //Reset our checkpoint
        Checkpoint.LastActivatedCheckpointID = 0;
    }
    
    /// <summary>
    /// The joinSucceed argument is not read. _hasCutscene stays false when the path matches no
    /// campaign level, and the scene still loads.
    /// </summary>
    public void OpenLevel(bool joinSucceed)
    {
        //Check for level settings
        LevelType type;
        LevelDescription campaignLvl=LevelCollection.GetLevelFromAssetGUID(SceneToLoadPath, out type);
        if (campaignLvl != null)
        {
            GameSettings.SelectedCampaignLevel = campaignLvl;
            _hasCutscene = campaignLvl.PreLevelCutscenes.Count > 0;
        }

        GGWPUNLevelLoadManager.LoadLevel(SceneToLoadPath, null);
    }
}

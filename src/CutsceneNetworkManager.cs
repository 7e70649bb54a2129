/*
 * Plays a list of cutscenes before a level while keeping every client in the room in step. The
 * array coroutine first hides the safe-area UI and pauses the level, audio and music. It then runs
 * three stages for each cutscene that has a clip: prepare, play and finish, each closed by a
 * SyncProperty yield, with networkSync false in offline mode. Cutscenes does the video work; this
 * class only drives the order and waits on its IsPrepared and IsPlaying flags.
 * UnpauseAfterCutscenes is shared static state, read at the end to decide whether the level
 * resumes.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class CutsceneNetworkManager
{
    /// <summary>
    /// Read only after the last cutscene, so callers can clear it to keep the level paused; the
    /// LevelDescription overload resets it to true before each run.
    /// </summary>
    public static bool UnpauseAfterCutscenes = true;

    public static IEnumerator PrepareAndPlayCutscene(LevelDescription levelDesc)
    {
        // A missing level or an empty list returns at once, without pausing anything or hiding the
        // UI.
        if (levelDesc == null || levelDesc.PreLevelCutscenes.Count == 0)
        {
            yield break;
        }

        UnpauseAfterCutscenes = true;
        // Resolves to the array overload; yielding the nested coroutine makes the caller wait for
        // the whole list.
        yield return PrepareAndPlayCutscene(levelDesc.PreLevelCutscenes.ToArray());
    }

    public static IEnumerator PrepareAndPlayCutscene(Cutscene[] cutscenes)
    {
        CanvasManager.GetSafeAreaTransform().gameObject.SetActive(false);
        GGWPUNRoomManager.KickPlayerWaitingToJoin();

        LevelManager.Pause();
        AudioManager.PauseAudio();
        AudioManager.PauseMusic();

        //Waiting for all clients in a lobby to load the cutscene before playing so that it's playing at the same time
        //If not done, one guy may see 30 seconds into the cutscene already when another just started
        bool networkSync = !PhotonNetwork.OfflineMode;
        for (int i = 0; i < cutscenes.Length; i++)
        {
            if (cutscenes[i] == null || cutscenes[i].Clip == null) //if null we just skip this one
            {
                continue;
            }

            // PREPARING_CUTSCENE is raised before the clip is loaded, so the log below is reached
            // only once every connection has started preparing.
            yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.PREPARING_CUTSCENE, true, networkSync);
            LogVerbose("All connections started preparing the cutscene");

            Cutscenes.Prepare(cutscenes[i]);
            // Polls every frame; IsPrepared reports false while Cutscenes has no instance or no
            // player.
            yield return new WaitUntil(() => Cutscenes.IsPrepared());
            yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.PREPARING_CUTSCENE, false, networkSync);
            LogVerbose("All connections finished preparing the cutscene and cutscene is starting");

            // Set locally with SetProperty and not waited on, unlike the SyncProperty steps.
            GGWPUNCustomPlayerProperties.SetProperty(CustomPlayerProperty.CUTSCENE_PLAYING, true);
            // Playback starts only after the loading screen is released, so the first frames are
            // not hidden behind it.
            yield return new WaitWhile(() => LoadingScreen.HoldOpen);
            LoadingScreen.Close();
            Cutscenes.Play();
            // IsPlaying turns false when the clip reaches its end, or when Cutscenes.VideoFinished
            // stops it after a skip or EndCutscene.
            yield return new WaitUntil(() => !Cutscenes.IsPlaying);

            yield return GGWPUNCustomPlayerProperties.SyncProperty(CustomPlayerProperty.CUTSCENE_PLAYING, false, networkSync);
            LogVerbose("Cutscene finished on all connections");
        }

        // Online, the loading screen is reopened once every cutscene is done; offline it stays
        // closed.
        if (networkSync)
        {
            LoadingScreen.Open();
        }

        if (UnpauseAfterCutscenes)
        {
            LevelManager.UnPause();
        }

        CanvasManager.GetSafeAreaTransform().gameObject.SetActive(true);

        LogVerbose("Played all cutscenes in list");
    }

    /// <summary>
    /// Logging hooks with empty bodies, so the LogVerbose calls in this class have no effect.
    /// </summary>
    private static void LogVerbose(string message)
    {
    }

    private static void LogWarningVerbose(string message)
    {
    }
}

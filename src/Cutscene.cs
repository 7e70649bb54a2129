/*
 * Data asset for one cutscene: the video clip to play, its subtitle file and its FMOD sound event.
 */
using UnityEngine;
using UnityEngine.Video;
using FMODUnity;

[CreateAssetMenu(fileName = "Cutscene", menuName = "Custom/Cutscene")]
public class Cutscene : ScriptableObject
{
    public TextAsset Subtitles;
    public VideoClip Clip;
    public string FmodEvent;
    public EventReference EventReference;
}

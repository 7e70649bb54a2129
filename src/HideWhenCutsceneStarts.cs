/*
 * Deactivates its GameObject on the first frame a cutscene is playing that was not already playing
 * at Awake.
 */
using UnityEngine;

public class HideWhenCutsceneStarts : MonoBehaviour
{

    protected bool _cutsceneWasPlaying;

    protected void Awake()
    {
        _cutsceneWasPlaying = Cutscenes.IsPlaying;
    }


    protected void Update()
    {
        if (Cutscenes.IsPlaying)
        {
            // A cutscene that is already running at Awake does not hide it. Once that cutscene
            // ends, the next one to start will.
            if (!_cutsceneWasPlaying)
            {
                gameObject.SetActive(false);
            }
        }
        else if (_cutsceneWasPlaying)
        {
            _cutsceneWasPlaying = false;
        }
    }

}

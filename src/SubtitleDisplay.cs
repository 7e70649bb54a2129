/*
 * Shows a cutscene's subtitles in step with playback by hooking into Cutscenes events. On
 * VideoStarted it activates and runs Begin on the current cutscene's subtitle file. On VideoEnded
 * it stops that coroutine, clears the text and hides. Begin times entries by unscaled time since
 * it started and sets each entry's text as the Localize term.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class SubtitleDisplay : MonoBehaviour
{
    protected TMP_Text _text;
    protected Localize _localize;

    protected Coroutine _subtitleCoroutine;

    protected void Start()
    {
        _text = GetComponent<TMP_Text>();
        _text.text = "";

        _localize = GetComponent<Localize>();

        if (Cutscenes.Instance)
        {
            Init();
        }
        else
        {
            // Polls every frame until Cutscenes exists, so the start order of the two does not
            // matter.
            StartCoroutine(DelayedStart());
        }
    }

    IEnumerator DelayedStart()
    {
        yield return new WaitUntil(() => Cutscenes.Instance != null);
        Init();
    }

    void Init()
    {
        gameObject.SetActive(false);

        Cutscenes.Instance.VideoStarted += OnVideoStarted;
        
        Cutscenes.Instance.VideoEnded += OnVideoEnded;
    }

    private void OnVideoStarted()
    {
        // Activated first, because a coroutine cannot start on an inactive object.
        gameObject.SetActive(true);
        _subtitleCoroutine = StartCoroutine(Begin(Cutscenes.Instance.GetSubtitleFileForCurrentScene()));
    }

    private void OnVideoEnded()
    {
        if(_subtitleCoroutine != null)
        {
            StopCoroutine(_subtitleCoroutine);
        }

        _text.text = string.Empty;
        gameObject.SetActive(false);
    }

    protected void OnDestroy()
    {
        if (Cutscenes.Instance)
        {
            Cutscenes.Instance.VideoStarted -= OnVideoStarted;
            Cutscenes.Instance.VideoEnded -= OnVideoEnded;
        }
    }

    public IEnumerator Begin(TextAsset subtitleFile)
    {
        if(subtitleFile == null)
        {
            yield break;
        }

        // While the subtitle option is off, no entry is shown.
        if (Options.GetToggleValue(ToggleOptions.Subtitles) == false)
        {
            yield break;
        }

        _text.text = string.Empty;

        List<Subtitle> subs = SRTParser.Load(subtitleFile);
        // Times count from when Begin starts, at VideoStarted, on the unscaled clock that a paused
        // level does not stop.
        float startTime = Time.unscaledTime;

        foreach (var subtitle in subs)
        {
            if (subtitle.Index < 0)
            {
                continue;
            }

            // Entries are shown one after another, so one whose From is earlier than the previous
            // To appears as soon as that one clears; From 1.5 and To 4.0 shows from 1.5 to 4.0
            // seconds.
            yield return new WaitUntil(() => (Time.unscaledTime - startTime) >= subtitle.From);

            // The subtitle text is used as a localization term, so Localize fills the label with
            // its translation.
            _localize.Term = subtitle.Text;
            yield return new WaitUntil(() => (Time.unscaledTime - startTime) >= subtitle.To);
            _text.text = string.Empty;
        }
    }
}

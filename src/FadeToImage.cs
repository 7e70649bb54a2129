/*
 * Fades an Image's alpha with coroutines. StartFade runs a full cycle from 0 up to 1, holds, and
 * goes back to 0. StartFadeIn and StartFadeOut stop any running fade and continue from the last
 * alpha written, held in _currentAlpha. After each sequence OnFadeCompleted is raised. The fade
 * out and the full cycle then remove this component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public sealed class FadeToImage : MonoBehaviour
{
	public delegate void FadeCompleted();
	/// <summary>
	/// Raised after fade in, fade out or the full cycle. The last two then destroy this component
	/// only; the GameObject and Image stay.
	/// </summary>
	public FadeCompleted OnFadeCompleted;

	[SerializeField, Header("Timers")]
	float _fadeInTime = 0.25f;
	[SerializeField]
	float _fadeOutTime;
	[SerializeField]
	float _stayFadedDuration;
	[SerializeField]
	Image _targetImage;

	float _elapsedTime;
	/// <summary>
	/// Last alpha written, seeded from the Image in Start, so an interrupted fade resumes from
	/// where it was.
	/// </summary>
	float _currentAlpha;

	void Start()
    {
		_currentAlpha = _targetImage.color.a;
    }

	/// <summary>
	/// This does not stop coroutines already running, unlike StartFadeIn and StartFadeOut.
	/// </summary>
	public void StartFade(float fadeInTime, float fadeOutTime, float stayFadedDuration)
	{
		_fadeInTime = fadeInTime;
		_fadeOutTime = fadeOutTime;
		_stayFadedDuration = stayFadedDuration;

		if (_targetImage)
		{
			StartCoroutine(Fade());
		}
	}

	public void StartFadeIn(float fadeInTime)
	{
		// Stopping first keeps two fades from writing alpha in the same frames.
		StopAllCoroutines();
		_fadeInTime = fadeInTime;
		if (_targetImage)
		{
			StartCoroutine(FadeIn());
		}
	}

	public void StartFadeOut(float fadeOutTime)
	{
		StopAllCoroutines();
		_fadeOutTime = fadeOutTime;
		if (_targetImage)
		{
			StartCoroutine(FadeOut());
		}
	}

	IEnumerator FadeIn()
	{
		float startAlpha = _currentAlpha; // Start from the current alpha
		float endAlpha = 1f;

		yield return StartCoroutine(Fade(startAlpha, endAlpha, _fadeInTime));
		OnFadeCompleted?.Invoke();
	}

	IEnumerator FadeOut()
	{
		float startAlpha = _currentAlpha; // Start from the current alpha
		float endAlpha = 0f;

		yield return StartCoroutine(Fade(startAlpha, endAlpha, _fadeOutTime));
		OnFadeCompleted?.Invoke();
		Destroy(this);
	}

	IEnumerator Fade()
	{
		// The full cycle always starts from 0 and ignores _currentAlpha.
		float startAlpha = 0;
		float endAlpha = 1;
		yield return StartCoroutine(Fade(startAlpha, endAlpha, _fadeInTime));
		yield return new WaitForSeconds(_stayFadedDuration);
		yield return StartCoroutine(Fade(endAlpha, startAlpha, _fadeOutTime));
		OnFadeCompleted?.Invoke();
		Destroy(this);
	}

	IEnumerator Fade(float startAlpha, float endAlpha, float fadeTime)
	{
		_elapsedTime = 0;

		// Lerp clamps t, so the final frame lands exactly on endAlpha. Example with fadeTime 0.25
		// and deltaTime 0.1: t is 0.4, 0.8, then 1.2, which is clamped to 1. A fadeTime of 0 sets
		// endAlpha in one frame.
		while (_elapsedTime <= fadeTime)
		{
			_elapsedTime += Time.deltaTime;
			_currentAlpha = Mathf.Lerp(startAlpha, endAlpha, _elapsedTime / fadeTime);
			Color alpha = _targetImage.color;
			alpha.a = _currentAlpha;
			_targetImage.color = alpha;
			yield return null;
		}
	}
}

/*
 * Runs and stops coroutines on one shared host object, created on first use and kept across scene
 * loads, so callers need no MonoBehaviour of their own.
 */
using System.Collections;
using UnityEngine;

public class CoroutineAssistant : MonoBehaviour
{
    private static CoroutineAssistant _Instance;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static Coroutine AssistCoroutine(IEnumerator routine)
    {
        if (_Instance == null)
        {
            _Instance = new GameObject("CoroutineAssistant").AddComponent<CoroutineAssistant>();
        }
        return _Instance.StartCoroutine(routine);
    }

    public static void StopAssistedCoroutine(Coroutine routine)
    {
        if (_Instance == null)
        {
            _Instance = new GameObject("CoroutineAssistant").AddComponent<CoroutineAssistant>();
        }
        // Stopping must go through the same host that started the routine.
        _Instance.StopCoroutine(routine);
    }
}

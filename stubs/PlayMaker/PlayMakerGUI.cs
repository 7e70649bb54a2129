// Stand-in for PlayMaker's PlayMakerGUI component (plain: draws nothing; keeps its settings).
using UnityEngine;

public class PlayMakerGUI : MonoBehaviour
{
    private static PlayMakerGUI _instance;

    public static PlayMakerGUI Instance
    {
        get { return _instance; }
    }

    public bool controlMouseCursor = true;

    private void Awake()
    {
        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}

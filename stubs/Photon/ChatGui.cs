// Stand-in for the Photon Chat demo's ChatGui (plain: no chat service; keeps the channel it is asked to show).
using UnityEngine;

public class ChatGui : MonoBehaviour
{
    private string _shownChannel;

    public void ShowChannel(string channelName)
    {
        _shownChannel = channelName;
    }
}

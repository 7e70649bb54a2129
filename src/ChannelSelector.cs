/*
 * Shows a channel name in a child Text and, when clicked, asks the first ChatGui found in the
 * scene to show that channel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
    public string Channel;

    public void SetChannel(string channel)
    {
        this.Channel = channel;
        this.GetComponentInChildren<UnityEngine.UI.Text>().text = this.Channel;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
    }
}

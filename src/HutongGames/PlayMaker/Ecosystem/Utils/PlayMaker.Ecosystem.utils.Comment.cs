/*
 * MonoBehaviour that only stores a text string on a GameObject.
 */
using UnityEngine;
namespace HutongGames.PlayMaker.Ecosystem.utils
{
    public class Comment : MonoBehaviour
    {
        public string Text;
    }
}

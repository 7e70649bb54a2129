/*
 * Component with no members, so it has no behaviour of its own.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
}

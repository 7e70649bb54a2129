using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Forces this selectable object to highlight on first selection
/// </summary>
[RequireComponent(typeof(Selectable))]
public class HighlightOnStart : MonoBehaviour { }

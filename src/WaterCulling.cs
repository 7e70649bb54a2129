/*
 * Empty component that also runs in edit mode and holds no code.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WaterCulling : MonoBehaviour {}

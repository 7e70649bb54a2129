/*
 * Empty marker attributes for sorting-layer and sorting-layer-mask fields, used for example by
 * ParticleLight2D.SortingLayerMask.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute { }
public class SortingLayerMaskAttribute : PropertyAttribute { }

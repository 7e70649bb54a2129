/*
 * Turns a bit mask over the project's sorting layers into their layer IDs, where bit i selects
 * entry i of SortingLayer.layers.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SortingLayerUtility
{
    public static int[] GetSortingLayersFromMask(int mask)
    {
        SortingLayer[] layers = SortingLayer.layers;

        List<int> orderValues = new List<int>();
        for (int i = 0; i < layers.Length; i++)
        {
            // For example, mask 5 (bits 0 and 2) returns the IDs of the first and third layers.
            // Bits past the layer count are ignored.
            if ((mask & (1 << i)) != 0)
            {
                orderValues.Add(layers[i].id);
            }
        }

        return orderValues.ToArray();
    }
}

/*
 * Extension that is true when two int-backed enum values share a bit.
 */
using System;
public static class Bitmask
{
    public static bool CompareBitmask(this Enum source, Enum mask)
    {
        return ((int)(object)source & (int)(object)mask) != 0;
    }
}

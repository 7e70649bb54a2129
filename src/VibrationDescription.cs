/*
 * Serializable settings for one vibration: an intensity and a duration.
 */
using System;

[Serializable]
public class VibrationDescription
{
    public float Intensity = 0.4f;
    public float Duration = 0.1f;
}

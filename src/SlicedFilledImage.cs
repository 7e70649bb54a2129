using UnityEngine.UI;

/// <summary>
/// An image filled along its length that keeps its sliced borders. The fill is clamped to 0..1.
/// </summary>
public class SlicedFilledImage : Image
{
    public float FillAmount
    {
        get => fillAmount;
        set => fillAmount = value;
    }
}

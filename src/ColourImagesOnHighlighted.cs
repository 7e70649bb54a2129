using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary> Highlight component that manages the states of UI objects via their colour states </summary>
public class ColourImagesOnHighlighted : AbstractHighlightComponent
{
    /// <summary> Children images to colour when the object is active and highlighted </summary>
    [SerializeField] protected List<Image> _images = new List<Image>();

    /// <summary> The colour that this emblem has when off </summary>
    [SerializeField] protected Color _startingColour = Color.white;

    /// <summary> The colour this component should be showing when selected </summary>
    [SerializeField] protected Color _highlightColour = new Color(0.8962264f, 0.5030705f, 0.5030705f, 1f);

    /// <summary> Updating the highlight to colour images </summary>
    protected override void UpdateHighlight()
    {
        if (_images != null)
        {
            // Either selection or hover, when enabled for this control, gives the highlight
            // colour; every listed image gets the same colour.
            Color targetColour = ShouldShowHighlight() ? _highlightColour : _startingColour;
            foreach (Image image in _images)
            {
                // Destroyed or unassigned entries in the list are skipped.
                if (image)
                {
                    image.color = targetColour;
                }
            }
        }
    }
}

/*
 * Once in Start, sizes grid cells so that amountPerRow columns, and as many rows as the children
 * need, fill the canvas reference resolution.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutAutoExpand : MonoBehaviour
{
	public GridLayoutGroup gridLayout;
	public CanvasScaler canvasScaler;

	public int amountPerRow = 3;

	void Start()
    {
        RecalculateGridLayout();		
	}

	void RecalculateGridLayout()
	{
		// Only gridLayout is checked, so canvasScaler must be assigned whenever gridLayout is.
		if(gridLayout != null)
		{
			gridLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;

			// Counts every child, inactive ones included.
			int itemCount = gridLayout.transform.childCount;

			var referenceResolution = canvasScaler.referenceResolution;
			var cellSize = gridLayout.cellSize;
			var spacing = gridLayout.spacing;
			// A partial row counts as a full row: 7 items at 3 per row gives 3 rows.
			int rowCount = Mathf.Max(1, (itemCount + amountPerRow - 1) / amountPerRow);


			// Example: a reference of 1920x1080, spacing 10, 3 per row and 7 items give width
			// (1920 - 20) / 3, about 633.3, and with 3 rows height (1080 - 20) / 3, about 353.3.
			var intendedSizeHorizontal = (referenceResolution.x - (spacing.x * (amountPerRow - 1))) / amountPerRow;
			var intendedSizeVertical = (referenceResolution.y - (spacing.y * (rowCount - 1))) / rowCount;

			cellSize.x = intendedSizeHorizontal;
			cellSize.y = intendedSizeVertical ;

			gridLayout.cellSize = cellSize;
		}
	}
}

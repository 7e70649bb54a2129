/*
 * A ScrollRect that forces the handle size of both scrollbars to FixedSize. It does this after
 * each LateUpdate and each Rebuild, replacing the size ScrollRect computes from its content.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectFixedSize : ScrollRect
{
	[Header("Fixed Handle Size override")]
	public float FixedSize = 0f;

	protected override void LateUpdate()
	{
		// Base runs first, so the size it computes is overwritten in the same frame.
		base.LateUpdate();
		SetSize();
	}

	public override void Rebuild(CanvasUpdate executing)
	{
		base.Rebuild(executing);
		SetSize();
	}

	protected void SetSize()
	{
		// A missing scrollbar is skipped, so either axis can be left without one.
		if (verticalScrollbar)
		{
			verticalScrollbar.size = FixedSize;
		}
		if (horizontalScrollbar)
		{
			horizontalScrollbar.size = FixedSize;
		}
	}
}

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.UI;

// Static interface for toggling and finding the Canvas this game requires
// If the Canvas does not currently exist, we will create one
public static class CanvasManager
{
	private static Canvas _canvas;

	// Find the Safe Area automatic layouter transform
	public static Transform GetSafeAreaTransform()
	{
		if (FindOrCreateCanvas())
			return ZENMERENUtility.FindDeepChildWithTag(_canvas.transform, "SafeArea");
		else
			return null;
	}

	// Find the dedicated root transform
	public static Transform GetCanvasTransform()
	{
		if (!FindOrCreateCanvas())
			return null;

		return _canvas.transform;
	}

	// Find the Canvas in the currently active scene hierarchy and store it in _canvas
	// If there is no Canvas present, instantiate one using the standard prefab
	// Returns whether the Canvas exists
	private static bool FindOrCreateCanvas()
	{
		// Cached until the canvas is destroyed; Unity's null check then finds or creates a new
		// one.
		if (!_canvas)
		{
			// First, let's see if the one we're intended to use is in the scene hierarchy
			foreach (Canvas levelCanvas in Object.FindObjectsOfType<Canvas>(true))
			{
				Transform safeArea = ZENMERENUtility.FindDeepChildWithTag(levelCanvas.transform, "SafeArea");
				if (safeArea != null)
				{
					_canvas = levelCanvas;
					break;
				}
			}

			// If it's not, create one from the prefab and store that
			if (!_canvas)
			{
				_canvas = Object.Instantiate(GlobalReferences.CanvasPrefab);
			}
		}

		return _canvas;
	}

	// Convenience methods for testing whether an active Canvas exists, and activating and deactivating this particular Canvas
	public static bool IsCanvasActive
	{
		get
		{
			if (!FindOrCreateCanvas())
				return false;

			return _canvas.gameObject.activeInHierarchy;
		}
	}

	public static void SetCanvasEnabled(bool enabled)
	{
		if (FindOrCreateCanvas())
        {
			// Walks up the parents, setting each one active or inactive, until the canvas reaches
			// the wanted state or the root is passed.
			for (Transform checkTransform = _canvas.transform; _canvas.gameObject.activeInHierarchy != enabled && checkTransform; checkTransform = checkTransform.parent)
            {
				checkTransform.gameObject.SetActive(enabled);
			}
        }
	}
}

using UnityEngine;

public class SortingLayerAnimationController : MonoBehaviour
{
  /// <summary>
  /// Moves the sprite to another sorting layer while this is enabled and moves it back when
  /// disabled.
  /// </summary>
  public SpriteRenderer Sprite;
  public string NewLayerName = "";
  private int _newLayerID;

  private int _originalLayerID;

  // Use this for initialization
  public void Start()
  {
    if (Sprite)
    {
      _originalLayerID = Sprite.sortingLayerID;
    }

    // An empty name leaves the new layer ID at 0, and SetNewSortingLayer treats 0 as not set.
    if (!NewLayerName.Equals(""))
    {
      _newLayerID = SortingLayer.NameToID(NewLayerName);
    }
  }


  /// <summary>
  /// OnEnable runs before Start on the first enable, so the IDs are still 0 then and the first
  /// switch does nothing.
  /// </summary>
  private void OnEnable()
  {
    SetNewSortingLayer();
  }

  private void OnDisable()
  {
    SetOriginalSortingLayer();
  }

  void SetNewSortingLayer()
  {
    // Layer ID 0 is treated as unset, so the layer with ID 0 can never be switched to or restored.
    if (Sprite && _newLayerID != 0)
    {
      Sprite.sortingLayerID = _newLayerID;
    }
  }

  void SetOriginalSortingLayer()
  {
    if (Sprite && _originalLayerID != 0)
    {
      Sprite.sortingLayerID = _originalLayerID;
    }
  }
}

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
  private bool _hasOriginalLayer;

  // Use this for initialization
  public void Start()
  {
    if (Sprite)
    {
      _originalLayerID = Sprite.sortingLayerID;
      _hasOriginalLayer = true;
    }

    // An empty name leaves the new layer ID at 0, and SetNewSortingLayer treats 0 as not set.
    if (!NewLayerName.Equals(""))
    {
      _newLayerID = SortingLayer.NameToID(NewLayerName);
    }

    SetNewSortingLayer();
  }


  /// <summary>
  /// OnEnable runs before Start on the first enable, so the IDs are still 0 then and Start
  /// applies the first switch.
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
    // Layer ID 0 is treated as unset, so the layer with ID 0 can never be switched to.
    if (Sprite && _newLayerID != 0)
    {
      Sprite.sortingLayerID = _newLayerID;
    }
  }

  void SetOriginalSortingLayer()
  {
    if (Sprite && _hasOriginalLayer)
    {
      Sprite.sortingLayerID = _originalLayerID;
    }
  }
}

/*
 * Whenever it is enabled, scales the sprite so its bounds cover the main camera's orthographic
 * view.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteFillScreen : MonoBehaviour
{
  protected SpriteRenderer _sprite;
  protected Camera _camera;

  void OnEnable()
  {
    FillScreen();
  }

  protected void FillScreen()
  {
    if (!_sprite)
    {
      _sprite = GetComponent<SpriteRenderer>();
    }
    if (!_camera)
    {
      // With no main camera or sprite renderer, the scale is left unchanged.
      _camera = Camera.main;
    }
    if (_sprite == null)
    {
      return;
    }
    if (_camera == null)
    {
      return;
    }

    // Reset scaling
    transform.localScale = Vector3.one;

    float spriteWidth = _sprite.sprite.bounds.size.x;
    float spriteHeight = _sprite.sprite.bounds.size.y;
    float cameraHeight = _camera.orthographicSize * 2.0f;
    // For example, orthographicSize 5 on a 1920×1080 screen gives a view of 17.78×10. A 2×1 sprite
    // then scales to (8.89, 10).
    float cameraWidth = cameraHeight / Screen.height * Screen.width;
    transform.localScale = new Vector2(cameraWidth / spriteWidth, cameraHeight / spriteHeight);
  }
}

/*
 * Reads camera controls from a Rewired player and forwards them to the cached GameCamera every
 * fixed step. Start must first obtain a player, either by claiming a free one or by taking over
 * the one held by a PlayerInputComponent on the same object; without one, input is never read.
 */
using Rewired;
using UnityEngine;

public class CameraInputComponent : MonoBehaviour
{
    private const string _cameraMapName = "CameraControl";

    public Player RewiredPlayerController;
    public Vector2 MovementInput { get; protected set; } = Vector2.zero;
    public float ZoomInput { get; protected set; }

    private GameCamera _camera;

    protected void Awake()
    {
        _camera = GameCamera.Instance;
    }

    protected void Start()
    {
        // Fallback takes the controller from PlayerInputComponent and destroys that component so
        // only this one reads it; if no player is found, camera control is not connected.
        if (!ControllerManager.ClaimFirstAvailablePlayer(ref RewiredPlayerController))
        {
            PlayerInputComponent component = GetComponent<PlayerInputComponent>();
            if (component)
            {
                RewiredPlayerController = component.RewiredPlayerController;
                Destroy(component);
            }
            if (RewiredPlayerController == null)
            {
                UnityEngine.Debug.LogWarning("Failed to claim controller for Camera Player");
                return;
            }
        }
        GameCamera.ConnectPlayerControl(true);
    }
    protected void FixedUpdate()
    {
        // Skipped while paused or without a player; MovementInput and ZoomInput then keep their
        // last values.
        if (LevelManager.Paused || RewiredPlayerController == null)
        {
            return;
        }


        MovementInput = new Vector2(RewiredPlayerController.GetAxis("HorizontalCamera"), RewiredPlayerController.GetAxis("VerticalCamera"));
        _camera.Move(MovementInput);
        ZoomInput = RewiredPlayerController.GetAxis("Zoom");
        _camera.Zoom(ZoomInput);
        if (RewiredPlayerController.GetButtonDown("ZoomOut"))
        {
            _camera.SpeedDown();
        }
        if (RewiredPlayerController.GetButtonDown("ZoomIn"))
        {
            _camera.SpeedUp();
        }
        if (RewiredPlayerController.GetButtonDown("ZoomReset"))
        {
            _camera.SpeedReset();
        }

    }
    protected void OnDestroy()
    {
        if (RewiredPlayerController != null)
        {
            RewiredPlayerController.isPlaying = false;
        }
    }
}

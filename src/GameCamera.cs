/*
 * Drives a single orthographic game camera that follows players in 2D. Each Update first computes
 * the size limit MaxExtents from forced constraints. It then builds target bounds from fixed
 * overrides, additional focus regions, player tracking bounds and aim points. The bounds are
 * fitted to the screen aspect and clamped in size, constrained (outside versus), eased toward, and
 * finally offset by screen shake. Other components register constraints, overrides and focus
 * regions through static Add/Remove calls keyed by their own MonoBehaviour, so re-adding from the
 * same source replaces the earlier entry. MaxExtents must be computed before bounds are built,
 * because the encapsulation and fitting helpers read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


/// <summary>
/// Component on the GameObject that holds the Camera; the static accessors reach whichever instance
/// Init registered last.
/// </summary>
public class GameCamera : MonoBehaviour
{
    #region Variables

    #region Constants
    /// <summary>
    /// Z value written into the eased position every frame; SnapToCameraPosition instead takes z
    /// from the bounds center.
    /// </summary>
    protected const float CAMERA_DEPTH = -1f;

    /// <summary>
    /// Scales the shake offset in ApplyScreenShake, and under player control it is also the
    /// half-height that MatchBoundsToAspectRatioAndScreenSize applies when Zoom drives the height
    /// negative.
    /// </summary>
    protected const float SHAKE_INTENSITY_SETTING_MULTIPLIER = 0.1f;

    #endregion

    #region Static instance

    /// <summary>
    /// Both statics are filled by Init, either from Awake or lazily through the MainCamera and
    /// Instance getters.
    /// </summary>
    private static Camera _mainCamera;
    private static GameCamera _instance;

    #endregion

    #region Debugging

    #region Editor

    [Header("Debug settings")]
    [SerializeField]
    protected bool _bVerbose = false;

    #endregion

    #region Private

    [Header("Camera defaults")]
    public float CameraZoomSmoothSpeed = 8f;
    /// <summary>
    /// SmoothToCameraPosition reads only the x component, as the lerp rate for both axes;
    /// CharacterDied and the movement overrides write the whole vector.
    /// </summary>
    public Vector2 CameraMovementSmoothSpeed = new Vector2(4f, 12f);
    public float MinDistanceFromCameraEdge = 1f;
    /// <summary>
    /// Padding passed to Bounds.Expand around each player, which grows the size, so 3 adds 1.5 on
    /// every side.
    /// </summary>
    public float PlayerEdgeDistance = 3f;

    /// <summary>
    /// Base half-heights, restored by RecalculateOrthoSize when no override outranks them; the min
    /// is the smallest half-height MatchBounds allows, and the max sets the default MaxExtents.
    /// </summary>
    [SerializeField]
    protected float _baseMinOrthoSize = 7f;
    [SerializeField]
    protected float _baseMaxOrthoSize = 12f;

    /// <summary>
    /// Elliptical limit for how far the aim point leads the camera: straight right or left the lead
    /// is at most 5, straight up or down at most 2.
    /// </summary>
    public Vector2 AimDirectionOffset = new Vector2(5f, 2f);

    protected float _orthoSizeSmoothVelocity = 0f;
    protected Vector3 _smoothLookVelocity = Vector3.zero;

    /// <summary>
    /// Target bounds for the current frame, before easing; the query helpers, the stationary-axis
    /// logic in versus and player-control mode all read this value.
    /// </summary>
    protected Bounds _cameraBounds;
    /// <summary>
    /// Eased bounds that match what is shown before shake; width is the half-height times the
    /// camera aspect.
    /// </summary>
    protected Bounds _smoothedCameraBounds;
    /// <summary>
    /// Read only while spectating; otherwise the getter returns LevelManager's sorted player list.
    /// </summary>
    protected List<CoreEntity> _focusedPlayerCharacters = new List<CoreEntity>();

    /// <summary>
    /// Eased camera center without shake; shake is added only to transform.position, so this value
    /// keeps easing undisturbed.
    /// </summary>
    protected Vector3 _cachedPosition = Vector3.zero;
    protected float _cachedFinalOrthoSize = 1f;
    /// <summary>
    /// Active min/max half-height, chosen by RecalculateOrthoSize from the overrides by priority.
    /// </summary>
    protected OrthoSizeOverride _cachedOrthoSize;
    public Dictionary<MonoBehaviour, CameraConstraint> Constraints { get; protected set; } = new Dictionary<MonoBehaviour, CameraConstraint>();
    protected Dictionary<MonoBehaviour, CameraMovementOverride> _movementOverrides = new Dictionary<MonoBehaviour, CameraMovementOverride>();
    protected Dictionary<MonoBehaviour, OrthoSizeOverride> _orthoSizeOverrides = new Dictionary<MonoBehaviour, OrthoSizeOverride>();
    protected Dictionary<MonoBehaviour, Bounds> _fixedCameraBoundsOverrides = new Dictionary<MonoBehaviour, Bounds>();
    protected Dictionary<MonoBehaviour, AdditionalFocusDescription> _additionalFocusBounds = new Dictionary<MonoBehaviour, AdditionalFocusDescription>();
    /// <summary>
    /// Speeds captured in Init, used to restore values after deaths and movement overrides.
    /// </summary>
    private Vector2 _cachedCameraMovementSmoothSpeed = new Vector2(4f, 12f);
    private float _cachedCameraZoomSmoothSpeed = 1f;
    private float _cachedMoveSpeed = 1f;
    protected bool _ignorePlayerPosition = false;
    protected bool _ignoreCameraConstraints = false;
    protected bool _ignoreCameraMovementOverrides = false;
    /// <summary>
    /// Aim vector frozen per character by IgnorePlayerCharacterAim; used in place of the live aim
    /// until removed.
    /// </summary>
    protected Dictionary<CoreEntity, Vector2> _playerCharacterAimToIgnore = new Dictionary<CoreEntity, Vector2>();

    /// <summary>
    /// When true, GetOptimalCameraBounds returns _cameraBounds unchanged, so Move and Zoom edits
    /// persist across frames.
    /// </summary>
    protected bool _playerControl = false;
    protected bool _spectating = false;

    /// <summary>
    /// Largest full width and height (not half) the camera may grow to; DetermineMaxExtent
    /// recomputes it every Update.
    /// </summary>
    public static Vector2 MaxExtents;

    protected Vector2 _screenShakeOffset;

    [SerializeField]
    public int ZoomSpeedDevider = 5;
    [SerializeField]
    public int MoveSpeedDevider = 2;
    #endregion

    #region Global values
    protected float _moveSpeed = 1f;
    protected float _zoomSpeed = 0.5f;
    #endregion

    /// <summary>
    /// Shake entries read and pruned each frame by ApplyScreenShake; the strongest current entry
    /// wins.
    /// </summary>
    protected List<Screenshake> ActiveScreenshakes = new List<Screenshake>();

    #endregion

    #endregion

    #region Properties

    /// <summary>
    /// Lazily registers the first GameCamera found in the scene if none has initialised yet; stays
    /// null when the scene has none.
    /// </summary>
    public static Camera MainCamera
    {
        get
        {
            if (_mainCamera == null)
            {
                FindObjectOfType<GameCamera>()?.Init();
            }
            return _mainCamera;
        }
    }

    public static GameCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                FindObjectOfType<GameCamera>()?.Init();
            }
            return _instance;
        }
    }

    // While this is possible to calculate yourself, at runtime it is relatively expensive
    public static Bounds CameraBounds
    {
        // Returns an empty Bounds at the origin when there is no instance, so callers get a
        // zero-size box instead of an exception.
        get
        {
            if (!Instance)
            {
                return new Bounds();
            }
            return Instance._cameraBounds;
        }
    }

    public static Bounds SmoothedCameraBounds
    {
        get
        {
            if (!Instance)
            {
                return new Bounds();
            }
            return Instance._smoothedCameraBounds;
        }
    }

    /// <summary>
    /// While spectating, the stored list is sorted in place by level direction on every read.
    /// Otherwise each read asks LevelManager for its sorted player list, so AddSpectatedCharacter
    /// and RemoveSpectatedCharacter then edit that list, not _focusedPlayerCharacters.
    /// </summary>
    public List<CoreEntity> FocusedPlayerCharacters
    {
        get
        {
            if (_spectating)
            {
                LevelManager.SortEntitiesByLevelDirection(ref _focusedPlayerCharacters);
                return _focusedPlayerCharacters;
            }

            return LevelManager.GetSortedPlayerCharacters(true);
        }
        protected set
        {
            _focusedPlayerCharacters = value;
        }
    }

    public bool Spectating
    {
        get
        {
            return _spectating;
        }
    }

    public static float CurrentScreenShakeIntensity { get; protected set; }
    #endregion

    #region Unity callbacks
    /// <summary>
    /// Init also runs from the lazy getters; its guard keeps the setup from repeating for this
    /// instance.
    /// </summary>
    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Returns early once this object is the registered instance, so the versus death handler is
    /// subscribed at most once per instance. Speeds are cached here, before any death or override
    /// changes them.
    /// </summary>
    private void Init()
    {
        if (_instance == this) return;

        _mainCamera = GetComponent<Camera>();
        _mainCamera.orthographic = true;

        _cachedOrthoSize.MinOrthoSize = _baseMinOrthoSize;
        _cachedOrthoSize.MaxOrthoSize = _baseMaxOrthoSize;
        _cachedFinalOrthoSize = _baseMinOrthoSize;

        _cachedCameraMovementSmoothSpeed = CameraMovementSmoothSpeed;
        _cachedCameraZoomSmoothSpeed = CameraZoomSmoothSpeed;
        _cachedMoveSpeed = _moveSpeed;

        if (GameSettings.IsVersus)
        {
            VersusManagerExtension.OnCharacterDied += CharacterDied;
        }

        _instance = this;
    }

    /// <summary>
    /// Slows camera easing for the respawn time. With the defaults, zoom 8 / 5 = 1.6 and movement
    /// (4,12) / 2 = (2,6). A second death before the reset divides the already reduced speeds
    /// again, and the first ResetSpeeds to finish restores the Init values.
    /// </summary>
    private void CharacterDied(HealthComponent context, CoreEntity source, EDamageType killingDamageType, float respawnTime)
    {
        StartCoroutine(ResetSpeeds(respawnTime));
        if (ZoomSpeedDevider != 0 && MoveSpeedDevider != 0)
        {
            CameraZoomSmoothSpeed /= ZoomSpeedDevider;
            CameraMovementSmoothSpeed /= MoveSpeedDevider;
        }
    }

    /// <summary>
    /// WaitForSeconds runs on scaled time, so a paused time scale delays the restore.
    /// </summary>
    IEnumerator ResetSpeeds(float deltaTime)
    {
        yield return new WaitForSeconds(deltaTime);

        CameraZoomSmoothSpeed = _cachedCameraZoomSmoothSpeed;
        CameraMovementSmoothSpeed = _cachedCameraMovementSmoothSpeed;
    }

    /// <summary>
    /// Mirrors the versus-only subscription made in Init.
    /// </summary>
    private void OnDestroy()
    {
        if (GameSettings.IsVersus)
        {
            VersusManagerExtension.OnCharacterDied -= CharacterDied;
        }
    }

    /// <summary>
    /// InstantRefocus removes itself from OnLevelStart, so this gives one snap at the next level
    /// start.
    /// </summary>
    private void Start()
    {
        GGWPUNLevelLoadManager.OnLevelStart += InstantRefocus;
    }

    /// <summary>
    /// Static so it can be used as an event handler; it unsubscribes on every call, whether or not
    /// an instance exists.
    /// </summary>
    public static void InstantRefocus()
    {
        if (Instance)
        {
            Instance.InstantRefocus_internal();
        }
        else
        {
            Debug.LogWarning("GameCamera :: InstantRefocus called when GameCamera instance was not valid!");
        }
        GGWPUNLevelLoadManager.OnLevelStart -= InstantRefocus;
    }

    /// <summary>
    /// Same pipeline as Update but snaps instead of easing. It always applies constraints, even in
    /// versus, and uses whatever MaxExtents the last Update computed.
    /// </summary>
    private void InstantRefocus_internal()
    {
        _cameraBounds = GetOptimalCameraBounds();

        MatchBoundsToAspectRatioAndScreenSize(ref _cameraBounds);

        ConstrainCamera(ref _cameraBounds);

        SnapToCameraPosition(_cameraBounds);
    }

    /// <summary>
    /// Order matters: MaxExtents must be current before GetOptimalCameraBounds and MatchBounds read
    /// it, and constraints run after aspect fitting so they see the final size.
    /// </summary>
    private void Update()
    {
        if (GGWPUNLevelLoadManager.LoadingLevel) return;

        DetermineMaxExtent();
        _cameraBounds = GetOptimalCameraBounds();

        // An origin center is the marker for "nothing to focus on"; the camera then keeps its last
        // position and size.
        if (_cameraBounds.center == Vector3.zero) return;

        MatchBoundsToAspectRatioAndScreenSize(ref _cameraBounds);
        // Passes the fields by ref, so an override changes _moveSpeed and
        // CameraMovementSmoothSpeed until RemoveCameraMovementOverride restores them.
        CameraMovementSpeedOverride(ref _moveSpeed, ref CameraMovementSmoothSpeed);
        if (GameSettings.IsVersus == false) ConstrainCamera(ref _cameraBounds);

        SmoothToCameraPosition(_cameraBounds);

        transform.position = ApplyScreenShake(_cachedPosition);
        MainCamera.orthographicSize = _cachedFinalOrthoSize;
    }

    /// <summary>
    /// Lerp with t = speed * deltaTime gives an exponential approach: at speed 4 and 60 fps each
    /// frame covers about 6.7% of the remaining distance, and t at or above 1 snaps fully.
    /// </summary>
    private void SmoothToCameraPosition(Bounds position)
    {
        _cachedPosition.x = Mathf.Lerp(_cachedPosition.x, position.center.x, CameraMovementSmoothSpeed.x * Time.deltaTime);
        _cachedPosition.y = Mathf.Lerp(_cachedPosition.y, position.center.y, CameraMovementSmoothSpeed.x * Time.deltaTime);
        _cachedPosition.z = CAMERA_DEPTH;

        // Orthographic size is a half-height, so the target is the bounds' y extent.
        _cachedFinalOrthoSize = Mathf.Lerp(_cachedFinalOrthoSize, position.extents.y, CameraZoomSmoothSpeed * Time.deltaTime);

        // Update cached smoothed camera bounds
        _smoothedCameraBounds.center = _cachedPosition;
        _smoothedCameraBounds.extents = new Vector3(_cachedFinalOrthoSize * MainCamera.aspect, _cachedFinalOrthoSize);
    }

    /// <summary>
    /// Jumps straight to the bounds and syncs the eased caches, so the next Update continues from
    /// here instead of easing back from the old view.
    /// </summary>
    private void SnapToCameraPosition(Bounds position)
    {
        transform.position = position.center;
        if (MainCamera)
        {
            MainCamera.orthographicSize = position.extents.y;
        }
        else
        {
            Debug.LogWarning("GameCamera :: SnapToCameraPosition called when no main camera was found!");
        }

        _cachedPosition = position.center;
        _cachedFinalOrthoSize = position.extents.y;
        _smoothLookVelocity = Vector2.zero;
        _orthoSizeSmoothVelocity = 0f;
    }

    /// <summary>
    /// Builds target bounds in priority order. Fixed overrides, when any exist, replace everything
    /// else and are merged without a size limit. Otherwise pre-player focus regions are merged
    /// without a limit, then players, their aim points and post-player focus regions are added
    /// through EncapsulateToMaxExtents. A region centered exactly on the origin is taken as "empty"
    /// and gets replaced by the next one.
    /// </summary>
    private Bounds GetOptimalCameraBounds()
    {
        if (_playerControl) return _cameraBounds;

        // Starts as a near-zero box at the origin; the origin center is the "nothing added yet"
        // marker checked below.
        Bounds cameraBounds = new Bounds(Vector3.zero, new Vector3(Mathf.Epsilon, Mathf.Epsilon));

        // Check overridded camera bounds
        if (_fixedCameraBoundsOverrides.Count > 0)
        {
            foreach (var pair in _fixedCameraBoundsOverrides)
            {
                Bounds bounds = pair.Value;
                // Override bounds are stored relative to their source's transform, so they follow
                // the source as it moves.
                bounds.center += pair.Key.transform.position;
                if (cameraBounds.center == Vector3.zero)
                {
                    cameraBounds = bounds;
                }
                else
                {
                    cameraBounds.Encapsulate(bounds);
                }
            }
        }
        else
        {
            // Check additional focus. Highest priority.
            foreach (var focus in _additionalFocusBounds)
            {
                // UnityEngine.Object equality treats destroyed sources as null, so focus from
                // destroyed objects is skipped.
                if (focus.Key == null) continue;

                if (focus.Value.PostPlayerPriority)
                {
                    continue;
                }

                Bounds bounds = focus.Value.Bounds;
                bounds.center += focus.Key.transform.position;
                DebugDrawer.DrawBounds(bounds, Color.yellow);
                if (cameraBounds.center == Vector3.zero)
                {
                    cameraBounds = bounds;
                }
                else
                {
                    cameraBounds.Encapsulate(bounds);
                }
            }

            // Check player positions. Lower priority than extra focus
            if (!_ignorePlayerPosition)
            {
                // Read once, because the getter re-sorts or fetches a fresh list on every access.
                List<CoreEntity> reArrangedPlayers = FocusedPlayerCharacters;

                for (int i = 0; i < reArrangedPlayers.Count; i++)
                {
                    CoreEntity player = reArrangedPlayers[i];

                    if (player == null) continue;

                    Bounds bounds = player.CameraTrackingBounds;
                    bounds.center += player.transform.position;
                    DebugDrawer.DrawBounds(bounds, Color.red);

                    // Only the center moves for the first player, so the size grows from the
                    // epsilon box via EncapsulateToMaxExtents below.
                    if (cameraBounds.center == Vector3.zero)
                    {
                        cameraBounds.center = bounds.center;
                    }

                    bounds.Expand(PlayerEdgeDistance);

                    cameraBounds = EncapsulateToMaxExtents(cameraBounds, bounds);

                    DebugDrawer.DrawBounds(cameraBounds, Color.green);

                    if (GameSettings.IsVersus == false)
                    {
                        // Then check aim position. 
                        for (int j = 0; j < 6; j++)
                        {
                            if (!player.WeaponManagerComponent             ||
                                !player.AimingComponent                    ||
                                !player.WeaponManagerComponent.ActiveWeapons[j]) continue;

                            Vector2 aim = Vector2.zero;
                            if (_playerCharacterAimToIgnore.ContainsKey(player))
                            {
                                aim = _playerCharacterAimToIgnore[player];
                            }
                            else
                            {
                                aim = player.AimingComponent.GetRawAimPos(0);
                            }

                            // Example: aim (3,4) normalises to (0.6,0.8), scaled by (5,2) to
                            // (3,1.6), length about 3.4, so the aim is clamped from 5 down to 3.4.
                            // Shorter aims are unchanged.
                            float aimLength = (aim.normalized * AimDirectionOffset).magnitude;
                            aim = Vector2.ClampMagnitude(aim, aimLength);
                            // The aim is an offset from the aiming component's sense position.
                            cameraBounds = EncapsulateToMaxExtents(cameraBounds, player.AimingComponent.SensePosition + aim);
                        }
                    }
                    DebugDrawer.DrawBounds(cameraBounds, Color.green);
                }
            }

            // Check extra focus overridden players.
            foreach (var focus in _additionalFocusBounds)
            {
                if (focus.Key == null) continue;

                if (focus.Value.PostPlayerPriority)
                {
                    Bounds bounds = focus.Value.Bounds;
                    bounds.center += focus.Key.transform.position;
                    
                    // When nothing has been added yet, the region is copied first, so the
                    // encapsulation below leaves it unchanged.
                    if (cameraBounds.center == Vector3.zero)
                    {
                        cameraBounds = bounds;
                    }

                    DebugDrawer.DrawBounds(bounds, Color.blue);

                    cameraBounds = EncapsulateToMaxExtents(cameraBounds, bounds);
                    DebugDrawer.DrawBounds(cameraBounds, Color.green);
                }
            }
        }

        return cameraBounds;
    }

    /// <summary>
    /// Widens whichever axis is too narrow for the screen aspect, then clamps the half-height while
    /// scaling both axes to keep that aspect. Example at 1920x1080 (aspect 1.778): extents (4,4)
    /// have ratio 1, so x becomes 7.11. With MaxExtents.y 24 the allowed half-height is 12, and a
    /// min ortho of 7 then scales (7.11,4) by 1.75 to (12.44,7). Without an instance only the
    /// aspect fit runs.
    /// </summary>
    public static void MatchBoundsToAspectRatioAndScreenSize(ref Bounds boundsToMatch)
    {
        float desiredAspectRatio = (float)Screen.width / (float)Screen.height;

        Vector3 extents = boundsToMatch.extents;
        // Zero extents become epsilon so the ratio below never divides by zero.
        if (extents.x == 0) extents.x = Mathf.Epsilon;
        if (extents.y == 0) extents.y = Mathf.Epsilon;

        float boundsAspectRatio = extents.x / extents.y;
        if (boundsAspectRatio < desiredAspectRatio)
        {
            extents.x *= desiredAspectRatio / boundsAspectRatio;
        }
        else
        {
            extents.y *= boundsAspectRatio / desiredAspectRatio;
        }
        
        // This functionality works weirdly in versus, and in such a way that is hard to successfully simulate without breaking other features, so we bypass this in versus
        if (Instance)
        {
            if (GameSettings.IsVersus == false)
            {
                float allowedMaxExtent = MaxExtents.y * 0.5f;
                if (extents.y > allowedMaxExtent)
                {
                    extents *= allowedMaxExtent / extents.y;
                }
                else if (extents.y < Mathf.Min(allowedMaxExtent, Instance._playerControl ? 0 : Instance._cachedOrthoSize.MinOrthoSize))
                {
                    extents *= Mathf.Min(allowedMaxExtent, Instance._playerControl ? SHAKE_INTENSITY_SETTING_MULTIPLIER : Instance._cachedOrthoSize.MinOrthoSize) / extents.y;
                }
            }
            else
            {
                // In versus the upper limit is effectively unreachable, so only the minimum
                // half-height applies.
                float allowedMaxExtent = float.MaxValue * 0.5f;
                if (extents.y > allowedMaxExtent)
                {
                    extents *= allowedMaxExtent / extents.y;
                }
                else if (extents.y < Mathf.Min(allowedMaxExtent, Instance._playerControl ? 0 : Instance._cachedOrthoSize.MinOrthoSize))
                {
                    extents *= Mathf.Min(allowedMaxExtent, Instance._playerControl ? SHAKE_INTENSITY_SETTING_MULTIPLIER : Instance._cachedOrthoSize.MinOrthoSize) / extents.y;
                }
            }
        }

        boundsToMatch.extents = extents;
    }

    /// <summary>
    /// Iterates through all constraints to figure out the smallest restraint we have that is FORCING the camera to shrink, if we do have those constraints, remember the maximum allowed to zoom out anyways
    /// </summary>
    private void DetermineMaxExtent()
    {
        // For each side, keeps the tightest edge among forced constraints whose direction passes
        // CompareBitmask for that side; non-forced constraints are ignored.
        float desiredAspectRatio = (float)Screen.width / (float)Screen.height;

        // max values as the iterations will overwrite this if we have a proper level out bounds
        float maxBoundRight = float.MaxValue;
        float minBoundLeft = float.MinValue;
        float maxBoundUp = float.MaxValue;
        float minBoundDown = float.MinValue;

        foreach (var constraint in Constraints)
        {
            // we always give the camera a max limit
            if (constraint.Value.ForceConstraint)
            {
                if (Bitmask.CompareBitmask(constraint.Value.ConstraintDirection, Direction.ED_Left) && constraint.Value.Bounds.min.x + constraint.Key.transform.position.x > minBoundLeft)
                {
                    minBoundLeft = constraint.Value.Bounds.min.x + constraint.Key.transform.position.x;
                }

                if (Bitmask.CompareBitmask(constraint.Value.ConstraintDirection, Direction.ED_Right) && constraint.Value.Bounds.max.x + constraint.Key.transform.position.x < maxBoundRight)
                {
                    maxBoundRight = constraint.Value.Bounds.max.x + constraint.Key.transform.position.x;
                }

                if (Bitmask.CompareBitmask(constraint.Value.ConstraintDirection, Direction.ED_Down) && constraint.Value.Bounds.min.y + constraint.Key.transform.position.y > minBoundDown)
                {
                    minBoundDown = constraint.Value.Bounds.min.y + constraint.Key.transform.position.y;
                }

                if (Bitmask.CompareBitmask(constraint.Value.ConstraintDirection, Direction.ED_Up) && constraint.Value.Bounds.max.y + constraint.Key.transform.position.y < maxBoundUp)
                {
                    maxBoundUp = constraint.Value.Bounds.max.y + constraint.Key.transform.position.y;
                }
            }
        }

        float xDist = float.MaxValue;
        float yDist = float.MaxValue;
        // A span exists only when both opposite sides are limited; otherwise that axis stays at
        // float.MaxValue.
        if (maxBoundRight < float.MaxValue && minBoundLeft > float.MinValue)
        {
            xDist = (maxBoundRight) - (minBoundLeft);
        }
        if (maxBoundUp < float.MaxValue && minBoundDown > float.MinValue)
        {
            yDist = (maxBoundUp) - (minBoundDown);
        }

        // Default limit from the active max ortho size: 12 gives height 24 and, at 16:9, width
        // 42.67. Requires an instance.
        MaxExtents = new Vector2(desiredAspectRatio * Instance._cachedOrthoSize.MaxOrthoSize * 2, Instance._cachedOrthoSize.MaxOrthoSize * 2);

        // Tightens the limit only when the level is smaller on some axis. Example with both spans
        // 30 by 20 at aspect 1.778: level aspect 1.5 is narrower, so x becomes 30 * 1.778 / 1.5 =
        // 35.56 and y stays 20.
        if (xDist < MaxExtents.x || yDist < MaxExtents.y)
        {
            if (xDist < float.MaxValue && yDist < float.MaxValue)
            {
                float levelAspectRatio = xDist / yDist;

                MaxExtents = new Vector2(xDist, yDist);
                if (levelAspectRatio < desiredAspectRatio)
                {
                    MaxExtents.x *= desiredAspectRatio / levelAspectRatio;
                }
                else
                {
                    MaxExtents.y *= levelAspectRatio / desiredAspectRatio;
                }
            }
            else if (xDist < float.MaxValue)
            {
                // Only the width is limited, so the height is scaled to keep the default aspect:
                // 24 * 30 / 42.67 = 16.875.
                MaxExtents.y *= xDist / MaxExtents.x;
                MaxExtents.x = xDist;
            }
            else if (yDist < float.MaxValue)
            {
                MaxExtents.x *= yDist / MaxExtents.y;
                MaxExtents.y = yDist;
            }
        }
    }

    /// <summary>
    /// Grows toward the point on each axis while the opposite edge stays fixed, with the new full
    /// size capped at MaxExtents. Example: x range [0,10] with point 14 and MaxExtents.x 12 gives
    /// extent 6 and center 6, so the range is [0,12] and the point stays outside.
    /// </summary>
    public static Bounds EncapsulateToMaxExtents(Bounds bounds, Vector2 point)
    {
        Vector2 extents = bounds.extents;
        Vector2 center = bounds.center;
        if (point.x < bounds.min.x)
        {
            extents.x = Mathf.Min(bounds.max.x - point.x, MaxExtents.x) * 0.5f;
            center.x -= extents.x - bounds.extents.x;
        }
        else if (point.x > bounds.max.x)
        {
            extents.x = Mathf.Min(point.x - bounds.min.x, MaxExtents.x) * 0.5f;
            center.x += extents.x - bounds.extents.x;
        }

        if (point.y < bounds.min.y)
        {
            extents.y = Mathf.Min(bounds.max.y - point.y, MaxExtents.y) * 0.5f;
            center.y -= extents.y - bounds.extents.y;
        }
        else if (point.y > bounds.max.y)
        {
            extents.y = Mathf.Min(point.y - bounds.min.y, MaxExtents.y) * 0.5f;
            center.y += extents.y - bounds.extents.y;
        }

        return new Bounds(center, extents * 2f);
    }

    /// <summary>
    /// We use extents for expanding
    /// </summary>
    public static Bounds EncapsulateToMaxExtents(Bounds bounds, Bounds toEncapsulate)
    {
        Vector2 extents = bounds.extents;
        Vector2 center = bounds.center;
        bool stationaryX = false;
        bool stationaryY = false;

        // Keeps the max edge fixed: x range [0,10] with min -4 gives extent 7 and center 5 - 2 =
        // 3, so the range is [-4,10].
        if (toEncapsulate.min.x < bounds.min.x)
        {
            if (GameSettings.IsVersus && bounds.max.x - toEncapsulate.min.x > (MaxExtents.x))
            {
                stationaryX = true;
            }
            else
            {
                extents.x = (bounds.max.x - toEncapsulate.min.x) * 0.5f;
                center.x -= extents.x - bounds.extents.x;
            }            
        }

        if (toEncapsulate.max.x > bounds.max.x)
        {
            if (GameSettings.IsVersus && toEncapsulate.max.x - bounds.min.x > (MaxExtents.x))
            {
                stationaryX = true;
            }
            else
            {
                extents.x = (toEncapsulate.max.x - bounds.min.x) * 0.5f;
                center.x += extents.x - bounds.extents.x;
            }               
        }

        if (toEncapsulate.min.y < bounds.min.y)
        {
            if (GameSettings.IsVersus && bounds.max.y - toEncapsulate.min.y > (MaxExtents.y))
            {
                stationaryY = true;
            }
            else
            {
                extents.y = (bounds.max.y - toEncapsulate.min.y) * 0.5f;
                center.y -= extents.y - bounds.extents.y;
            }                
        }

        if (toEncapsulate.max.y > bounds.max.y)
        {
            if (GameSettings.IsVersus && toEncapsulate.max.y - bounds.min.y > (MaxExtents.y))
            {
                stationaryY = true;
            }
            else
            {
                extents.y = (toEncapsulate.max.y - bounds.min.y) * 0.5f;
                center.y += extents.y - bounds.extents.y;
            }                
        }

        // The previous-bounds fallback applies only when _cameraBounds differs from the default
        // zero Bounds, that is, after a first frame has been computed.
        if (stationaryX)
        {
            if (Instance._cameraBounds != default)
            {
                center = Instance._cameraBounds.center;
                extents.x = Instance._cameraBounds.extents.x;
            }
        }

        if (stationaryY)
        {
            if (Instance._cameraBounds != default)
            {
                center = Instance._cameraBounds.center;
                extents.y = Instance._cameraBounds.extents.y;
            }
        }

        Bounds toReturn = new Bounds(center, extents * 2f);

        // && binds tighter than ||, so Unity's Encapsulate runs when neither axis is stationary or
        // no previous bounds exist, guaranteeing full containment in those cases.
        if (!stationaryY && !stationaryX || Instance._cameraBounds == default)
        {
            toReturn.Encapsulate(toEncapsulate);
            return toReturn;
        }

        return toReturn;
    }

    /// <summary>
    /// Non-forced constraints are applied first and forced ones after, so forced constraints act on
    /// bounds already adjusted by the normal ones.
    /// </summary>
    public void ConstrainCamera(ref Bounds bounds)
    {
        if (_ignoreCameraConstraints) return;

        // Do all normal constraints first
        foreach (var constraintPair in Constraints)
        {
            if (constraintPair.Value.ForceConstraint == false)
            {
                constraintPair.Value.Constrain(ref bounds, constraintPair.Key.transform);
            }
        }
        // Now do all forced constraints
        foreach (var constraintPair in Constraints)
        {
            if (constraintPair.Value.ForceConstraint)
            {
                constraintPair.Value.Constrain(ref bounds, constraintPair.Key.transform);
            }
        }
    }

    /// <summary>
    /// Keyed by source, so calling again from the same source replaces its constraint rather than
    /// adding another.
    /// </summary>
    public static void AddCameraConstraint(CameraConstraint newBounds, MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Adding camera constraint from " + source?.name, source);
        Instance.Constraints[source] = newBounds;
    }

    public static void RemoveCameraConstraint(MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Remove camera constraint with source " + source?.name, source);
        Instance.Constraints.Remove(source);
    }

    /// <summary>
    /// Only the entry that enumerates last in the dictionary is applied; its edits persist in the
    /// ref targets rather than being recomputed per frame.
    /// </summary>
    public void CameraMovementSpeedOverride(ref float movementSpeed, ref Vector2 movementSmoothSpeed)
    {
        if (_ignoreCameraMovementOverrides) return;

        if (_movementOverrides.Count > 0)
        {
            var last = _movementOverrides.Last();
            last.Value?.OverrideMovementSpeed(ref movementSpeed, ref movementSmoothSpeed);
        }
    }

    public static void AddCameraMovementOverride(CameraMovementOverride movementOverride, MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Adding camera movement override from " + source?.name, source);
        Instance._movementOverrides[source] = movementOverride;
    }

    /// <summary>
    /// Restoring happens only when the last override is removed; removing one of several leaves the
    /// values the remaining one wrote.
    /// </summary>
    public static void RemoveCameraMovementOverride(MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Remove camera movement override with source " + source?.name, source);
        Instance._movementOverrides.Remove(source);

        // Reset camera movement
        if (Instance._movementOverrides.Count == 0)
        {
            Instance.CameraMovementSmoothSpeed = Instance._cachedCameraMovementSmoothSpeed;
            Instance._moveSpeed = Instance._cachedMoveSpeed;
        }
    }

    /// <summary>
    /// The new min/max take effect immediately: the min feeds MatchBounds and the max feeds the
    /// next DetermineMaxExtent.
    /// </summary>
    public static void AddCameraOrthoSizeOverride(OrthoSizeOverride orthoSizeOverride, MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Adding ortho size override from " + source?.name);
        Instance._orthoSizeOverrides[source] = orthoSizeOverride;
        Instance.RecalculateOrthoSize();
    }

    public static void RemoveCameraOrthoSizeOverride(MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Remove ortho size override with source " + source?.name);
        Instance._orthoSizeOverrides.Remove(source);
        Instance.RecalculateOrthoSize();
    }

    /// <summary>
    /// Recalculate the most prioritized ortho size override if its still active. Otherwise, this will
    /// stay at the base bounds. If many overrides are applied at once, it will rely on individual structs being directly comparable.
    /// </summary>
    private void RecalculateOrthoSize()
    {
        _cachedOrthoSize = new OrthoSizeOverride
        {
            Priority = -1,
            MinOrthoSize = _baseMinOrthoSize,
            MaxOrthoSize = _baseMaxOrthoSize
        };

        foreach (OrthoSizeOverride orthoSizeOverride in Instance._orthoSizeOverrides.Values)
        {
            if (_cachedOrthoSize.Priority < orthoSizeOverride.Priority)
            {
                _cachedOrthoSize = orthoSizeOverride;
            }
        }
    }

    /// <summary>
    /// While any fixed bound exists, focus regions and players are ignored entirely by
    /// GetOptimalCameraBounds.
    /// </summary>
    public static void AddFixedBoundConstraint(Bounds fixedBounds, MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Adding fixed bound constraint from " + source?.name);
        Instance._fixedCameraBoundsOverrides[source] = fixedBounds;
    }

    public static void RemoveFixedBoundConstraint(MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Remove fixed bound constraint with source " + source?.name);
        Instance._fixedCameraBoundsOverrides.Remove(source);
    }

    /// <summary>
    /// postPlayerPriority chooses the merge pass: false merges before players with no size cap,
    /// true merges after players under the MaxExtents cap.
    /// </summary>
    public static void AddAdditionalFocus(Bounds fixedBounds, MonoBehaviour source, bool postPlayerPriority)
    {
        if (!Instance) return;
        DebugLog("Adding additional focus from " + source?.name);
        Instance._additionalFocusBounds[source] = new AdditionalFocusDescription()
        {
            Bounds = fixedBounds,
            Source = source,
            PostPlayerPriority = postPlayerPriority
        };
    }

    public static void RemoveAdditionalFocus(MonoBehaviour source)
    {
        if (!Instance) return;
        DebugLog("Remove additional focus with source " + source?.name);
        Instance._additionalFocusBounds.Remove(source);
    }

    public static void SetIgnorePlayerPosition(bool ignore)
    {
        if (!Instance) return;
        Instance._ignorePlayerPosition = ignore;
    }

    public static void SetIgnoreCameraConstraint(bool ignore)
    {
        if (!Instance) return;
        Instance._ignoreCameraConstraints = ignore;
    }

    public static void SetIgnoreCameraMovementOverrides(bool ignore)
    {
        if (!Instance) return;
        Instance._ignoreCameraMovementOverrides = ignore;
    }

    /// <summary>
    /// Snapshots the current aim once; calling again while ignored does not refresh the stored
    /// vector.
    /// </summary>
    public static void IgnorePlayerCharacterAim(CoreEntity playerCharacter)
    {
        if (!Instance) return;

        if (Instance._playerCharacterAimToIgnore.ContainsKey(playerCharacter))
        {
            // nothing to do
        }
        else
        {
            Instance._playerCharacterAimToIgnore.Add(playerCharacter, playerCharacter.AimingComponent.GetRawAimPos(0));
        }
    }

    public static void StopIgnorePlayerCharacterAim(CoreEntity playerCharacter)
    {
        if (!Instance) return;

        if (Instance._playerCharacterAimToIgnore.ContainsKey(playerCharacter))
        {
            Instance._playerCharacterAimToIgnore.Remove(playerCharacter);
        }
        else
        {
            // nothing to do
        }
    }

    /// <summary>
    /// Switches to manual camera control: constraints and player tracking are ignored, and players'
    /// input stops respecting camera bounds. GetOptimalCameraBounds then keeps _cameraBounds, so
    /// Move and Zoom accumulate.
    /// </summary>
    public static void ConnectPlayerControl(bool control)
    {
        if (!Instance) return;

        SetIgnoreCameraConstraint(control);
        SetIgnorePlayerPosition(control);

        foreach (ZENMERENPlayer player in GameManager.Players)
        {
            // Stops at the first null player entry, so later players are left unchanged.
            if (!player) break;
            player.InputComponent.IgnoreCameraBounds = control;
        }

        Instance._playerControl = control;
    }

    /// <summary>
    /// Stores the given list by reference, so later edits by the caller change what is tracked, and
    /// each read sorts it in place.
    /// </summary>
    public void StartSpectating(List<CoreEntity> playerCharacters)
    {
        _spectating = true;
        FocusedPlayerCharacters = playerCharacters;
    }

    public void StartSpectating(CoreEntity playerCharacter)
    {
        List<CoreEntity> characterList = new List<CoreEntity>();
        characterList.Add(playerCharacter);
        StartSpectating(characterList);
    }

    public void ReplaceSpectatedCharacters(List<CoreEntity> playerCharacters)
    {
        FocusedPlayerCharacters = playerCharacters;
    }

    public void AddSpectatedCharacter(CoreEntity character)
    {
        FocusedPlayerCharacters.Add(character);
    }

    public void RemoveSpectatedCharacter(CoreEntity character)
    {
        FocusedPlayerCharacters.Remove(character);
    }

    /// <summary>
    /// Keeps the stored list; only the flag decides whether it is read.
    /// </summary>
    public void StopSpectating()
    {
        _spectating = false;
    }

    /// <summary>
    /// Tests against the target bounds, not the eased view, using strict comparisons; a positive
    /// distanceFromEdge shrinks the box on every side.
    /// </summary>
    public static bool IsWithinCameraBounds(Vector2 position, float distanceFromEdge = 0f)
    {
        if (!Instance) return false;

        return Instance._cameraBounds.min.x + distanceFromEdge < position.x &&
               Instance._cameraBounds.min.y + distanceFromEdge < position.y &&
               Instance._cameraBounds.max.x - distanceFromEdge > position.x &&
               Instance._cameraBounds.max.y - distanceFromEdge > position.y;
    }

    /// <summary>
    /// Returns, per side exceeded, a unit step pointing back inside. For example, a point left of
    /// and above the box gives (1,-1); the result is not normalised.
    /// </summary>
    public static Vector2 IsWithinCameraBoundsDir(Vector2 position, float distanceFromEdge = 0f)
    {
        if (!Instance) return Vector2.zero;

        Vector2 dir = new Vector2();

        if (Instance._cameraBounds.min.x + distanceFromEdge > position.x)
        {
            dir += Vector2.right;
        }
        if (Instance._cameraBounds.min.y + distanceFromEdge > position.y)
        {
            dir += Vector2.up;
        }
        if (Instance._cameraBounds.max.x - distanceFromEdge < position.x)
        {
            dir += Vector2.left;
        }
        if (Instance._cameraBounds.max.y - distanceFromEdge < position.y)
        {
            dir += Vector2.down;
        }

        return dir;
    }

    /// <summary>
    /// Uses the target center but the half-size of the current eased orthographic size. Example:
    /// half-width 10 and a point 13 right of center gives an xDelta of 3.
    /// </summary>
    public static Vector2 DifferenceFromCameraBounds(Vector2 position)
    {
        if (!Instance || IsWithinCameraBounds(position, 0f)) return Vector2.zero;

        float halfCameraWidth = GetCameraWidth() / 2;
        float halfCameraHeight = GetCameraHeight() / 2;

        Vector2 boundsCenter = Instance._cameraBounds.center;
        Vector2 fromCenter = position - boundsCenter;

        float xDelta = Mathf.Max(0, Mathf.Abs(fromCenter.x) - halfCameraWidth);
        float yDelta = Mathf.Max(0, Mathf.Abs(fromCenter.y) - halfCameraHeight);

        return new Vector2(xDelta, yDelta);
    }

    public static float DistanceFromCameraBounds(Vector2 position)
    {
        Vector2 dir = DifferenceFromCameraBounds(position);
        return dir.magnitude;
    }

    /// <summary>
    /// Projects the target onto the edge of a box centered on the eased camera position with the
    /// target half-sizes. Example: extents (8,4), target (16,2) scales to (2,0.5), normalises to
    /// (0.97,0.24), is divided by 0.97 to (1,0.25), then scaled back to (8,1).
    /// </summary>
    public static Vector2 LastVisiblePositionToTarget(Vector2 position)
    {
        Vector2 cameraCenter = Instance._cachedPosition;
        Vector2 fromCenterToTarget = position - cameraCenter;
        fromCenterToTarget /= Instance._cameraBounds.extents;

        fromCenterToTarget.Normalize();
        float max = Mathf.Max(Mathf.Abs(fromCenterToTarget.x), Mathf.Abs(fromCenterToTarget.y));

        fromCenterToTarget /= max;
        fromCenterToTarget *= Instance._cameraBounds.extents;
        fromCenterToTarget += cameraCenter;

        return fromCenterToTarget;
    }

    public static Vector2 DifferenceFromCameraCenter(Vector2 position)
    {
        Vector2 cameraCenter = Instance._cachedPosition;
        return position - cameraCenter;
    }

    /// <summary>
    /// Unlike the Vector2 overload, Expand grows the box here, so a positive distanceFromEdge is
    /// more lenient, adding half of it on each side.
    /// </summary>
    public static bool IsWithinCameraBounds(CoreEntity entity, float distanceFromEdge = 0f)
    {
        if (!Instance || !entity) return false;

        Bounds cameraBounds = Instance._cameraBounds;
        cameraBounds.Expand(distanceFromEdge);

        Bounds trackingBounds = entity.CameraTrackingBounds;
        trackingBounds.center += entity.transform.position;

        return cameraBounds.Intersects(trackingBounds);
    }

    public static bool IsWithinCameraBounds(Bounds bounds)
    {
        if (!Instance) return false;

        return Instance._cameraBounds.Intersects(bounds);
    }

    public static bool IsWhollyWithinCameraBounds(Bounds bounds)
    {
        if (!Instance) return false;

        // The size check returns early for bounds too large to fit; the strict edge tests follow.
        if (bounds.size.x > Instance._cameraBounds.size.x || bounds.size.y > Instance._cameraBounds.size.y) return false;

        return (Instance._cameraBounds.min.x < bounds.min.x) &&
               (Instance._cameraBounds.min.y < bounds.min.y) &&
               (Instance._cameraBounds.max.x > bounds.max.x) &&
               (Instance._cameraBounds.max.y > bounds.max.y);
    }


    /// <summary>
    /// Reads the live camera, so the value includes easing but not the current target size.
    /// </summary>
    public static float GetCameraWidth()
    {
        return MainCamera.orthographicSize * 2 * MainCamera.aspect;
    }

    public static float GetCameraHeight()
    {
        return MainCamera.orthographicSize * 2;
    }

    /// <summary>
    /// Camera is being moved using wasd keys
    /// </summary>
    /// <param name="movement">Coordinates of the key</param>
    public void Move(Vector2 movement)
    {
        _cameraBounds.center += (Vector3)movement * _moveSpeed;
    }

    /// <summary>
    /// Camera is being zoomed using camera up and down keys
    /// </summary>
    /// <param name="zoom">Camera up and down keys</param>
    public void Zoom(float zoom)
    {
        _cameraBounds.extents = new Vector3(_cameraBounds.extents.x - zoom * _zoomSpeed, _cameraBounds.extents.y - zoom * _zoomSpeed);
    }
    /// <summary>
    /// Lower the camera speed while using WASD keys
    /// </summary>
    public void SpeedDown()
    {
        _moveSpeed *= 0.8f;
    }

    /// <summary>
    /// Increase Camera speed while using wasd keys
    /// </summary>
    public void SpeedUp()
    {
        _moveSpeed *= 1.2f;
    }

    /// <summary>
    /// Restore default camera speed
    /// </summary>
    public void SpeedReset()
    {
        _moveSpeed = 1f;
    }

    #endregion

    #region Shake Functions

    public static void Shake(float duration, float intensity, float fadeInTime, float fadeOutTime)
    {
        Instance?.Shake_Internal(duration, intensity, fadeInTime, fadeOutTime);
    }

    public static void ShakeWithFallOff(float duration, float intensity, float fadeInTime, float fadeOutTime, float fallOffValue, Vector3 pos)
    {
        Instance?.ShakeWithFallOff_Internal(duration, intensity, fadeInTime, fadeOutTime, fallOffValue, pos);
    }

    public static void StopUnSourcedShake(float fadeOutTime)
    {
        Instance?.StopUnSourcedShake_Internal(fadeOutTime);
    }

    public static void StartShake(UnityEngine.Object Source, float intensity, float fadeInTime)
    {
        Instance?.StartShake_Internal(Source, intensity, fadeInTime);
    }

    public static void StopShake(UnityEngine.Object Source, float fadeOutTime)
    {
        Instance?.StopShake_Internal(Source, fadeOutTime);
    }

    /// <summary>
    /// Timed, unsourced shake that ends by itself; it is added even when the fades overlap.
    /// </summary>
    protected void Shake_Internal(float duration, float intensity, float fadeInTime, float fadeOutTime)
    {
        if (fadeInTime + fadeOutTime > duration)
        {
            DebugLogWarning("The fades applied to this camera shake overlap");
        }
        ActiveScreenshakes.Add(new Screenshake
        {
            _screenShakeStart = Time.time,
            _screenShakeEnd = Time.time + duration,
            _screenShakeFadeInTime = fadeInTime,
            _screenShakeFadeOutTime = fadeOutTime,
            _screenShakeIntensity = intensity
        });
    }

    /// <summary>
    /// Scales intensity by the distance outside the target bounds: with a fall-off of 10 and a
    /// distance of 4 the factor is 0.6, and at 10 or beyond it is 0. A point inside the bounds gets
    /// full strength.
    /// </summary>
    protected void ShakeWithFallOff_Internal(float duration, float intensity, float fadeInTime, float fadeOutTime, float fallOffValue, Vector3 pos)
    {
        if (fallOffValue > 0)
        {
            float distance = DistanceFromCameraBounds(pos);

            float distanceRatio = 1 - (distance / fallOffValue);
            distanceRatio = Mathf.Clamp(distanceRatio, 0f, 1f);

            Shake_Internal(duration, intensity * distanceRatio, fadeInTime, fadeOutTime);
        }
        else
        {
            Shake_Internal(duration, intensity, fadeInTime, fadeOutTime);
        }
    }

    /// <summary>
    /// Sourced shake with no end time, one per source. Calling again only updates the intensity and
    /// keeps the original start and fade-in.
    /// </summary>
    protected void StartShake_Internal(UnityEngine.Object source, float intensity, float fadeInTime)
    {
        Screenshake existingScreenshake = ActiveScreenshakes.FirstOrDefault(ss => ss._source == source);
        if (existingScreenshake == null)
        {
            ActiveScreenshakes.Add(new Screenshake
            {
                _source = source,
                _screenShakeStart = Time.time,
                _screenShakeFadeInTime = fadeInTime,
                _screenShakeIntensity = intensity
            });
        }
        else
        {
            existingScreenshake._screenShakeIntensity = intensity;
        }
    }

    /// <summary>
    /// Detaches the source, turning the shake into a timed one that fades out from now. A null
    /// source returns early so unsourced shakes cannot be matched.
    /// </summary>
    protected void StopShake_Internal(UnityEngine.Object source, float fadeOutTime)
    {
        if (!source) return;
        foreach (Screenshake ss in ActiveScreenshakes)
        {
            if (ss._source == source)
            {
                ss._source = null;
                ss._screenShakeEnd = Time.time + fadeOutTime;
                ss._screenShakeFadeInTime = 0f;
                ss._screenShakeFadeOutTime = fadeOutTime;
            }
        }
    }

    /// <summary>
    /// Reschedules every unsourced shake, including ones already fading, to end fadeOutTime from
    /// now.
    /// </summary>
    protected void StopUnSourcedShake_Internal(float fadeOutTime)
    {
        foreach (Screenshake ss in ActiveScreenshakes)
        {
            if (ss._source == null)
            {
                ss._source = null;
                ss._screenShakeEnd = Time.time + fadeOutTime;
                ss._screenShakeFadeInTime = 0f;
                ss._screenShakeFadeOutTime = fadeOutTime;
            }
        }
    }

    /// <summary>
    /// Takes the strongest current shake, not the sum, and drops expired ones. Offset per axis = I
    /// * slider * 0.1 * random in [-I, I], so it grows with the square of I: I = 2 with slider 1
    /// gives at most ±0.4. While paused no shake is consumed or pruned and
    /// CurrentScreenShakeIntensity is not updated.
    /// </summary>
    public Vector3 ApplyScreenShake(Vector3 position)
    {
        if (LevelManager.Paused) return position;
        float currentIntensity = 0f;
        for (int i = 0; i < ActiveScreenshakes.Count; i++)
        {
            float screenShakeIntensity = ActiveScreenshakes[i].ConsumeScreenshake();

            if (screenShakeIntensity < 0)
            {
                ActiveScreenshakes.RemoveAt(i);
                // Steps back so the element shifted into slot i is not skipped.
                i--;
            }
            else if (screenShakeIntensity > currentIntensity)
            {
                currentIntensity = screenShakeIntensity;
            }
        }


        CurrentScreenShakeIntensity = currentIntensity;
        return position + (currentIntensity * Options.GetSliderValue(SliderOptions.CameraShakeIntensity) * SHAKE_INTENSITY_SETTING_MULTIPLIER * new Vector3(UnityEngine.Random.Range(-currentIntensity, currentIntensity), UnityEngine.Random.Range(-currentIntensity, currentIntensity)));
    }

    /// <summary>
    /// A class, so entries found in the list can be modified in place by StartShake_Internal and
    /// StopShake_Internal.
    /// </summary>
    protected class Screenshake
    {
        public float _screenShakeStart;
        public float _screenShakeEnd;
        public float _screenShakeFadeInTime;
        public float _screenShakeFadeOutTime;
        public float _screenShakeIntensity;
        public UnityEngine.Object _source;

        /// <summary>
        /// Returns -1 once an unsourced shake is past its end. Otherwise it ramps from 0 up to full
        /// intensity across the fade-in and, for unsourced shakes, from full back to 0 across the
        /// fade-out. If a sourced shake's object is destroyed, !_source becomes true and, with the
        /// end still at its default 0, the shake is dropped on the next read.
        /// </summary>
        public float ConsumeScreenshake()
        {
            if (Time.time > _screenShakeEnd && !_source)
            {
                return -1;
            }
            if (_screenShakeStart + _screenShakeFadeInTime > Time.time)
            {
                return Mathf.Lerp(_screenShakeIntensity, 0, (_screenShakeStart + _screenShakeFadeInTime - Time.time) / _screenShakeFadeInTime);
            }
            if (_screenShakeEnd - _screenShakeFadeOutTime < Time.time && !_source)
            {
                return Mathf.Lerp(_screenShakeIntensity, 0, (Time.time - (_screenShakeEnd - _screenShakeFadeOutTime)) / _screenShakeFadeOutTime);
            }

            return _screenShakeIntensity;
        }
    }

    #endregion

    #region Debug Functions
    /// <summary>
    /// Both log helpers have empty bodies, so calls to them produce no output.
    /// </summary>
    protected static void DebugLog(string message, UnityEngine.Object context = null)
    {
    }

    protected static void DebugLogWarning(string message, UnityEngine.Object context = null)
    {
    }
    #endregion
}

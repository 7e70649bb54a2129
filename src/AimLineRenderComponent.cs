/*
 * Draws three things for each weapon slot: a line along the weapon's computed trajectory, an
 * optional sprite at the line's end, and an optional aim-target sprite at the raw aim position.
 * Renderers are built on start for occupied slots. The weapon manager's switch callback later
 * rebuilds them or tears them down, and the public setters restyle or toggle them per slot. Each
 * client frame feeds trajectory points into the line and moves the endpoint, but hides both while
 * the weapon reloads or once after a line is set up. The authority update moves only the aim
 * targets.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(WeaponManagerComponent))]
public class AimLineRenderComponent : EntitySubComponent
{
    [Header("Materials")]
    public Material SpriteMaterial;
    public Material DefaultAimlineMaterial;

    [Header("Aimline")] 
    public bool DisableOnStart = false;
    [SortingLayer]
    public int DefaultAimlineSortingLayer = 0;
    public float DefaultAimlineWidth = 0.1f;
    public Gradient DefaultAimlineColor = new Gradient();

    [Header("Endpoint")] 
    [Tooltip("Leave this empty to prevent creation of Endpoints")]
    public Sprite EndpointSprite;
    public float EndpointScale = 1;
    public Color EndpointColor = Color.white;
    
    [Header("Aim Target")] 
    [Tooltip("Leave this empty to prevent creation of Aimtargets")]
    public Sprite AimTargetSprite;
    public float AimTargetScale = 1;
    public Color AimTargetColor = Color.yellow;
    

    /// <summary>
    /// Indexed by weapon slot 0 to 5. An entry stays null until that slot's renderer is built, so
    /// every access below checks it first.
    /// </summary>
    protected LineRenderer[] _aimTrajectoryVisualizer = new LineRenderer[6];
    protected SpriteRenderer[] _aimlineEndPoints = new SpriteRenderer[6];
    protected SpriteRenderer[] _aimTargets = new SpriteRenderer[6];

    protected override void StartAuthority()
    {
        base.StartAuthority();
        // Only occupied slots get renderers now, but every slot subscribes to switch events so a
        // weapon equipped later gets its renderers through UpdateRenderer.
        for (int i = 0; i < 6; ++i)
        {
            if (WeaponManagerComponent.ActiveWeapons[i] != null)
            {
                CreateRenderer(i);
                if (WeaponManagerComponent.ActiveWeapons[i].ShowAimLine)
                    SetAimlineEnabled(!DisableOnStart, i);
            }
            WeaponManagerComponent.OnSwitchWeapons[i] += UpdateRenderer;

            // Owned entities tint line, endpoint and aim target with the owning local player's
            // colour; the line keeps the default gradient's alpha (see SetLineColor).
            if (HasOwner)
            {
                SetLineColor(ZENMERENGlobalSettings.PlayerColours[Owner.LocalPlayerIndex], i);
                SetAimTargetColor(ZENMERENGlobalSettings.PlayerColours[Owner.LocalPlayerIndex], i);
            }
        }
    }

    /// <summary>
    /// Set whenever an aimline is configured. The next client update hides the first occupied slot
    /// it reaches instead of drawing it, then clears the flag.
    /// </summary>
    private bool _forceDelay = false;
    private void CreateRenderer(int weaponSlot)
    {
        if (WeaponManagerComponent.ActiveWeapons[weaponSlot].ShowAimLine)
            CreateAimline(weaponSlot);

        // Owners on a gamepad get no aim target. Entities without an owner get one whenever
        // AimTargetSprite is set.
        if(!HasOwner || !Owner.InputComponent.IsUsingGamepad) CreateAimTarget(AimTargetSprite, weaponSlot);
    }

    private void CreateAimline(int slot)
    {
        // Reuses an existing LineRenderer, so repeated calls only restyle it.
        if(_aimTrajectoryVisualizer[slot] == null)
        {
            var go = new GameObject("AimLine " + slot);
            go.transform.SetParent(transform, false);
            _aimTrajectoryVisualizer[slot] = go.AddComponent<LineRenderer>();
        }
            
        _aimTrajectoryVisualizer[slot].material = DefaultAimlineMaterial;
        _aimTrajectoryVisualizer[slot].sortingOrder = 0;
        _aimTrajectoryVisualizer[slot].sortingLayerID = DefaultAimlineSortingLayer;
        _aimTrajectoryVisualizer[slot].colorGradient = DefaultAimlineColor;
        SetWidth(DefaultAimlineWidth, slot);
        _forceDelay = true;

        // No endpoint is built when EndpointSprite is unset.
        if(EndpointSprite)
        {
            if(_aimlineEndPoints[slot] == null)
                _aimlineEndPoints[slot] = new GameObject("Aimline Endpoint " + slot).AddComponent<SpriteRenderer>();
                    
            _aimlineEndPoints[slot].sprite = EndpointSprite;
            _aimlineEndPoints[slot].material = SpriteMaterial;
            _aimlineEndPoints[slot].color = EndpointColor;
            _aimlineEndPoints[slot].sortingOrder = 0;
            _aimlineEndPoints[slot].sortingLayerID = DefaultAimlineSortingLayer;
            _aimlineEndPoints[slot].transform.parent = transform;
                
            // Divides by the parent's world scale so the endpoint appears at EndpointScale in
            // world size. For example, EndpointScale 1 under a parent scaled (2,2,1) gives a local
            // scale of (0.5,0.5,1).
            Vector3 s = EndpointScale * Vector3.one;
            s.x /= transform.lossyScale.x;
            s.y /= transform.lossyScale.y;
            s.z /= transform.lossyScale.z;
            _aimlineEndPoints[slot].transform.localScale = s;
        }
    }
        
    private void CreateAimTarget(Sprite sprite, int weaponSlot)
    {
        // A null sprite builds nothing, so leaving AimTargetSprite empty turns aim targets off.
        if (sprite == null) return;
            
        if (_aimTargets[weaponSlot] == null)
        {
            _aimTargets[weaponSlot] = new GameObject("Aim target " + weaponSlot).AddComponent<SpriteRenderer>();
        }
            
        _aimTargets[weaponSlot].sprite = sprite;
        _aimTargets[weaponSlot].material = SpriteMaterial;
        _aimTargets[weaponSlot].color = AimTargetColor;
        // Order 1 draws the aim target above the line and endpoint, which use 0 on the same layer.
        _aimTargets[weaponSlot].sortingOrder = 1;
        _aimTargets[weaponSlot].sortingLayerID = DefaultAimlineSortingLayer;
        _aimTargets[weaponSlot].transform.parent = transform;
        // Unlike the endpoint, this scale is not divided by the parent's world scale.
        _aimTargets[weaponSlot].transform.localScale = Vector3.one * AimTargetScale;
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();
        for (int i = 0; i < 6; ++i)
        {
            if (WeaponManagerComponent.ActiveWeapons[i] == null) continue;
            
            // The line is emptied and the endpoint disabled rather than deactivated, so the active
            // state set by SetAimlineEnabled survives reloading.
            if (WeaponManagerComponent.ActiveWeapons[i].IsReloading || _forceDelay)
            {
                _forceDelay = false;
                if (_aimTrajectoryVisualizer[i])
                {
                    _aimTrajectoryVisualizer[i].positionCount = 0;
                }
                if (_aimlineEndPoints[i])
                {
                    _aimlineEndPoints[i].enabled = false;
                }
                continue;
            }

            // The trajectory is materialised once so it can be both counted and passed to
            // SetPositions.
            var line = WeaponManagerComponent.ActiveWeapons[i].CalculateTrajectory().ToArray();
            if (line.Length < 0) continue;

            if (_aimTrajectoryVisualizer[i])
            {
                _aimTrajectoryVisualizer[i].positionCount =  line.Length;
                _aimTrajectoryVisualizer[i].SetPositions(line);
            }

            // An empty trajectory leaves the endpoint as it was.
            if (_aimlineEndPoints[i] && line.Length != 0)
            {
                _aimlineEndPoints[i].enabled = true;
                _aimlineEndPoints[i].transform.position = line.Last();
            }

            // Aim targets follow the raw, unsmoothed aim point in world space, not the end of the
            // trajectory.
            if (HasAimingComponent && _aimTargets[i])
            {
                _aimTargets[i].transform.position = AimingComponent.GetRawAimPos(i);
            }
        }
    }

    /// <summary>
    /// This update moves only the aim targets; trajectory drawing happens in UpdateClient.
    /// </summary>
    protected override void UpdateAuthority()
    {
        base.UpdateAuthority();
        for (int i = 0; i < 6; ++i)
        {
            if (WeaponManagerComponent.ActiveWeapons[i] == null) continue;

            if (HasAimingComponent && _aimTargets[i])
            {
                _aimTargets[i].transform.position = AimingComponent.GetRawAimPos(i);
            }
        }
    }

    /// <summary>
    /// Switch callback. A new weapon that shows an aimline gets its renderers built, enabled
    /// according to DisableOnStart, and recoloured. In every other case the slot's line and
    /// endpoint are destroyed. The aim target is kept in both cases.
    /// </summary>
    protected void UpdateRenderer(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        if (newWeapon != null && newWeapon.ShowAimLine)
        {
            CreateRenderer(slot);
            SetAimlineEnabled(!DisableOnStart, slot);
            if (HasOwner)
            {
                SetLineColor(ZENMERENGlobalSettings.PlayerColours[Owner.LocalPlayerIndex], slot);
                SetAimTargetColor(ZENMERENGlobalSettings.PlayerColours[Owner.LocalPlayerIndex], slot);
            }
            return;
        }
            
        if (_aimTrajectoryVisualizer[slot])
        {   
            Destroy(_aimTrajectoryVisualizer[slot].gameObject);
            _aimTrajectoryVisualizer[slot] = null;
        }
            
        if (_aimlineEndPoints[slot])
        {   
            Destroy(_aimlineEndPoints[slot].gameObject);
            _aimlineEndPoints[slot] = null;
        }
    }

    public void SetWidth(float width, int slot)
    {
        if (_aimTrajectoryVisualizer[slot])
        {
            _aimTrajectoryVisualizer[slot].startWidth =  width;
            _aimTrajectoryVisualizer[slot].endWidth = width;
        }
    }
    
    public void SetLineColor(Color color, int slot)
    {
        if (_aimTrajectoryVisualizer[slot])
        {
            // Uses the given colour at both ends and DefaultAimlineColor's alpha keys scaled by
            // color.a. For example, keys of 1 and 0.5 with color.a 0.5 become 0.5 and 0.25.
            Gradient grad = new Gradient();
            var alphaKeys = DefaultAimlineColor.alphaKeys;
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                alphaKeys[i].alpha *= color.a;
            }
            grad.SetKeys(
                new[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
                alphaKeys);
            _aimTrajectoryVisualizer[slot].colorGradient = grad;
        }

        if (_aimlineEndPoints[slot])
        {
            _aimlineEndPoints[slot].color =  color;
        }
    }

    public void SetAimTargetScale(float scale, int slot)
    {
        if(_aimTargets[slot])
        {
            _aimTargets[slot].transform.localScale = Vector3.one * scale;
        }
    }
    
    public void SetAimTargetColor(Color color, int slot)
    {
        if(_aimTargets[slot])
        {
            _aimTargets[slot].color = color;
        }
    }

    /// <summary>
    /// Returns early for an empty slot. Otherwise it builds the line on demand, even when the
    /// slot's weapon has ShowAimLine off, then toggles the line's and endpoint's GameObjects.
    /// </summary>
    public void SetAimlineEnabled(bool enabled, int slot)
    {
        if (WeaponManagerComponent.ActiveWeapons[slot] == null) return;
        if (_aimTrajectoryVisualizer[slot] == null) CreateAimline(slot);
        
        _aimTrajectoryVisualizer[slot].gameObject.SetActive(enabled);
        if (_aimlineEndPoints[slot])
        {
            _aimlineEndPoints[slot].gameObject.SetActive(enabled);
        }
    }
    
    public void SetAimTargetEnabled(bool enabled, int slot)
    {
        if (_aimTargets[slot])
        {
            _aimTargets[slot].gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Builds a target when none exists, otherwise swaps only the sprite. A null sprite with no
    /// existing target builds nothing.
    /// </summary>
    public void SetAimtargetSprite(Sprite sprite, int slot)
    {
        if (WeaponManagerComponent.ActiveWeapons[slot] == null)
        {
            Debug.LogWarning("tried to create aim target sprite for empty weapon slot");
            return;
        }
        
        if (!_aimTargets[slot])
        {
            CreateAimTarget(sprite, slot);
        }
        else
        {
            _aimTargets[slot].sprite = sprite;
        }
    }
}

/*
 * Fades the alpha of every material on the mesh that has a _Color property toward a target
 * opacity, starting opaque or transparent according to LevelMaskStartState. FadeInLevelMask and
 * FadeOutLevelMask set the target and re-enable the component. Update steps toward the target and
 * disables the component once it is reached, so nothing runs while the mask is idle.
 */
using UnityEngine;

public class LevelMask : PolygonColliderVisualiser
{
    public enum StartState
    {
        Opaque,
        Transparent
    }

    protected MeshRenderer _meshRenderer;
    protected float _targetOpacity = 1f;
    protected float _currentOpacity = 1f;
    public float LevelmaskOpacityFadeDuration = 1f;
    public StartState LevelMaskStartState;

    void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();

        switch(LevelMaskStartState)
        {
            case StartState.Opaque:
                SetOpacity(1f);
                // Target equals current here, so the first Update sees no difference and disables
                // the component.
                _targetOpacity = 1f;
                break;
            case StartState.Transparent:
                SetOpacity(0f);
                _targetOpacity = 0f;
                break;
        }
    }

    public void FadeInLevelMask()
    {
        // Re-enabling restarts Update, which turns itself off again when the fade finishes.
        enabled = true;
        _targetOpacity = 1f;
    }

    public void FadeOutLevelMask()
    {
        enabled = true;
        _targetOpacity = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if(_targetOpacity != _currentOpacity)
        {
            // The step is deltaTime/duration per frame, so a full 0-to-1 fade takes duration
            // seconds; e.g. duration 2 at 0.5 s frames gives 0, 0.25, 0.5, 0.75, 1.
            SetOpacity(Mathf.MoveTowards(_currentOpacity, _targetOpacity, Time.deltaTime / LevelmaskOpacityFadeDuration));
        }
        else
        {
            enabled = false;
        }
    }

    void SetOpacity(float opacity)
    {
        if(!_meshRenderer)
        {
            Debug.Log("Cannot set opacity on levelmesh, no meshrenderer found");
            return;
        }

        // Reading materials gives this renderer its own material instances, so the fade does not
        // alter the shared material assets.
        foreach(Material material in _meshRenderer.materials)
        {
            if (!material.HasProperty("_Color"))
            {
                // A material without _Color is skipped; the remaining materials are still updated.
                continue;
            }

            Color currentColor = material.GetColor("_Color");
            currentColor.a = opacity;
            material.SetColor("_Color", currentColor);
        }

        // At zero opacity the renderer is switched off instead of drawing fully transparent
        // geometry.
        _meshRenderer.enabled = opacity > 0f;
        _currentOpacity = opacity;
    }
}

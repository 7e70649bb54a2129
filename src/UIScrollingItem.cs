/*
 * Moves its object by Speed units per second and destroys it after Lifetime seconds, optionally
 * fading all child Graphics linearly to transparent. It uses unscaled time, so it keeps moving and
 * expiring while the time scale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollingItem : MonoBehaviour
{    
    public bool FadeOutRenders = false;
    public Vector2 Speed = new Vector2(10,0);
    public float Lifetime = 2.0f;
    protected float _creationTimestamp;

    void Awake()
    {
        _creationTimestamp = Time.unscaledTime;
    }

    public void Update()
    {
        // Age in unscaled seconds since Awake.
        var deltaTime = Time.unscaledTime - _creationTimestamp;
        if(deltaTime> Lifetime)
        {
            Destroy(gameObject);
            return;
        }
        transform.position += (Vector3)Speed * Time.unscaledDeltaTime;
        if(FadeOutRenders)
        {
            // Fetched every frame and includes Graphics on this object.
            var graphics = GetComponentsInChildren<Graphic>();
            foreach(var graphic in graphics)
            {
                var color = graphic.color;
                // e.g. a Lifetime of 2 and an age of 0.5 give an alpha of 0.75; any alpha set
                // elsewhere is overwritten.
                color.a = 1.0f - deltaTime / Lifetime;
                graphic.color = color;
            }
        }
    }
}

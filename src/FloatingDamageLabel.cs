/*
 * Short-lived text that shows a health change. Awake schedules its destruction after LifeTime
 * seconds. Update moves it along FloatDirection and can fade it, and SetValue chooses the colour.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class FloatingDamageLabel : MonoBehaviour
{
    public Vector2 FloatDirection;
    public float LifeTime;
    public bool FadeOpacity;

    public Color NormalDamageColor = Color.yellow;
    public Color WeakPointColor = Color.red;
    public Color HealingColor = Color.green;

    protected TMP_Text _text;
    protected float _spawnTime;

    public void Awake()
    {
        _text = GetComponent<TMP_Text>();
        _spawnTime = Time.time;
        // LifeTime is read here, so it must be set on the prefab before the label is spawned.
        Destroy(this.gameObject, LifeTime);
    }

    public void SetValue(bool weakpoint, float healthChangeValue)
    {
        _text.SetText(healthChangeValue.ToString(), true);

        // Healing is checked first, so a positive value is green even on a weak point. Zero counts
        // as damage.
        if (healthChangeValue > 0)
        {
            _text.color = HealingColor;
        }
        else if (weakpoint)
        {
            _text.color = WeakPointColor;
        }
        else
        {
            _text.color = NormalDamageColor;
        }
    }

    private void Update()
    {
        transform.position = transform.position + (Vector3)FloatDirection * Time.deltaTime;
        if (FadeOpacity)
        {
            // Alpha falls linearly. With LifeTime 2, it is 0.75 after 0.5 seconds.
            _text.alpha = 1 - ((Time.time - _spawnTime) / LifeTime);
        }
    }
}

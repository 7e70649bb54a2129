/*
 * Makes the attached audio source fully 3D and, each frame, fits its spread and distance rolloff
 * to the camera's width.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioAttenuator : MonoBehaviour
{
    public float RolloffDistance = 10f;

    protected AudioSource source;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Linear;
    }

    void Update()
    {
        if (source.isVirtual)
            return;

        // Spread falls from 180 at the camera's x to 0 at half the camera width away; e.g. half
        // width 8 and offset 4 give 90.
        source.spread = Mathf.Lerp(180f, 0f, Mathf.Abs(transform.position.x - GameCamera.Instance.transform.position.x) / (GameCamera.GetCameraWidth() / 2f));

        source.minDistance = GameCamera.GetCameraWidth() / 2f;
        source.maxDistance = source.minDistance + RolloffDistance;
    }
}

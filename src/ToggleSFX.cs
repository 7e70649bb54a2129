/*
 * Base for toggle controls that holds FMOD click and hover event references and plays a one-shot
 * sound. PlaySFX looks up the event description by GUID and returns if it is not valid. It then
 * starts an instance and releases it at once, so FMOD frees the instance when playback ends.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public abstract class ToggleSFX : MonoBehaviour
{
    [Header("OnClick")]
    public EventReference SFXReferenceOnClick;

    [Header("OnHover")]
    public EventReference SFXReferenceOnHover;

    public void PlaySFX(EventReference SFXReference)
    {
        RuntimeManager.StudioSystem.getEventByID(SFXReference.Guid, out EventDescription sfxID);

        if (!sfxID.isValid())
        {
            return;
        }

        EventInstance instance = RuntimeManager.CreateInstance(SFXReference);

        if (instance.isValid())
        {
            instance.start();
            instance.release();
        }
    }
}

/*
 * Plays random ambient sound events at the centre of this object's 2D collider while entities are
 * inside the trigger. The master client picks an event index and sends it by RPC to every client,
 * so all of them play the same sound. Each time it reschedules the next play after a random gap
 * plus the length of the chosen event.
 */
using FMODUnity;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AmbientAudioZone : NetworkedEntityTrigger {
    [Header("Audio Settings")]
    public AudioSettings AmbientFXSettings = new AudioSettings();

    [EventRef(MigrateTo = nameof(RandomZoneEventReferences))]
    public List<string> RandomZoneEvents = new List<string>();
    public List<EventReference> RandomZoneEventReferences = new List<EventReference>();

    public float MinTimeBetweenEffects = 15;
    public float MaxTimeBetweenEffects = 75;
    /// <summary>
    /// Starts negative so the timer counts as already expired, which lets the first entrant arm it.
    /// </summary>
    private float _timeToPlaySound = -1;

    protected override void TriggerEntered(CoreEntity entity) {
        base.TriggerEntered(entity);

        // Moves the deadline only once the previous one has passed, so repeated entries don't keep
        // postponing a pending sound. For example, entering at t=100 with the defaults schedules a
        // sound between 115 and 175.
        if (PhotonView.IsMine && _timeToPlaySound < Time.time) {
            _timeToPlaySound = Time.time + Random.Range(MinTimeBetweenEffects, MaxTimeBetweenEffects);
        }
    }

    protected void Update() {
        if (PhotonNetwork.IsMasterClient) {

            if (_enteredEntities.Count > 0 && _timeToPlaySound < Time.time) {
                // The int overload of Random.Range excludes its maximum, so soundId is always in
                // 0..Count-1.
                var soundId = Random.Range(0, RandomZoneEventReferences.Count);
                PhotonView.RPC(nameof(RPCPlayRandomSound), RpcTarget.All, soundId);

                // Adds the event's length so that the random gap counts from the end of the sound.
                _timeToPlaySound = Time.time + Random.Range(MinTimeBetweenEffects, MaxTimeBetweenEffects) + AudioManager.GetEventLength(RandomZoneEventReferences[soundId]);
            }
        }
    }

    /// <summary>
    /// RpcTarget.All runs this on every client, the sender included.
    /// </summary>
    [PunRPC]
    protected void RPCPlayRandomSound(int soundID) {
        AudioManager.PlayOneShot(RandomZoneEventReferences[soundID], AmbientFXSettings, GetComponent<Collider2D>().bounds.center);
    }
}

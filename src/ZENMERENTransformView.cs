/*
 * Syncs 2D position, optional Z rotation and velocity over Photon. The writer sends position,
 * packed with rotation in z when SyncRotation is set, followed by velocity. Readers store the
 * target, the position held when the packet arrived and the packet's server send time. FixedUpdate
 * then interpolates from that position to the target over the gap between the last two packets.
 * Teleport moves the object at once, and the local side relays it to others by RPC.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class ZENMERENTransformView : EntitySubComponent {
    public bool SyncRotation;


    Vector2 _networkPosition;
    float _networkRotation;

    protected Vector2 _velocity;
    protected Rigidbody2D _rb2d;

    protected float _currentTime = 0;
    protected double _lastPacketTime = 0;
    protected double _currentPacketTime = 0;
    protected Vector2 _positionAtLastPacket = Vector2.zero;
    protected float _rotationAtLastPacket = 0;

    protected override void StartClient() {
        base.StartClient();
        _networkPosition = transform.position;
    }

    protected override void PreStartClient() {
        // Configures the rigidbody before base.PreStartClient: full kinematic contacts, continuous
        // collision detection and interpolated rendering.
        _rb2d = GetComponent<Rigidbody2D>();
        if (_rb2d) {
            _rb2d.useFullKinematicContacts = true;
            _rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            _rb2d.interpolation = RigidbodyInterpolation2D.Interpolate;

        }

        base.PreStartClient();
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        base.OnPhotonSerializeView(stream, info);

        if (stream.IsWriting) {
            if (SyncRotation) {
                // Rotation rides in z, so writer and reader must use the same SyncRotation setting
                // for the casts on receive to match.
                stream.SendNext(new Vector3(transform.position.x, transform.position.y, transform.rotation.eulerAngles.z));
            }
            else {
                stream.SendNext((Vector2)transform.position);
            }
            stream.SendNext(_velocity);
        } else {
            if (SyncRotation) {
                var networkVector = (Vector3)stream.ReceiveNext();

                _networkPosition = networkVector;
                _networkRotation = networkVector.z;
                _rotationAtLastPacket = transform.rotation.eulerAngles.z;
            }
            else {
                _networkPosition = (Vector2)stream.ReceiveNext();
            }

            _velocity = (Vector2)stream.ReceiveNext();

            // Restarts interpolation from where the object is now toward the new target.
            _currentTime = 0;
            _lastPacketTime = _currentPacketTime;
            _currentPacketTime = info.SentServerTime;
            _positionAtLastPacket = (Vector2)transform.position;
        }
    }

    protected override void FixedUpdateClient() {
        base.FixedUpdateClient();
        if (!photonView.IsMine) {
            // The interpolation span is the gap between the previous two send times. Packets 0.1 s
            // apart with a 0.02 s fixed step reach the target in 5 steps, and Lerp clamps at 1, so
            // the object then holds there.
            var timeToLerp = _currentPacketTime - _lastPacketTime;
            _currentTime += Time.fixedDeltaTime;
            if (_rb2d) {
                _rb2d.MovePosition(Vector3.Lerp(_positionAtLastPacket, _networkPosition, (float)(_currentTime / timeToLerp)));
            }
            else {
                transform.position = Vector3.Lerp(_positionAtLastPacket, _networkPosition, (float)(_currentTime / timeToLerp));
            }

            if (SyncRotation) {
                transform.rotation = Quaternion.Lerp(Quaternion.Euler(0, 0, _rotationAtLastPacket), Quaternion.Euler(0, 0, _networkRotation), (float)(_currentTime / timeToLerp));
            }
        }
    }

    public override void ResetForReuse() {
        base.ResetForReuse();
        _networkPosition = Vector2.zero;
        _networkRotation = 0;

        _velocity = Vector2.zero;
        // Cleared here and fetched again in PreStartClient. Teleport dereferences it, so it needs
        // that step to have run.
        _rb2d = null;

        _currentTime = 0;
        _lastPacketTime = 0;
        _currentPacketTime = 0;
        _positionAtLastPacket = Vector2.zero;
    }

    public void Teleport(Vector2 teleportPosition, bool negateVelocity) {
        transform.position = teleportPosition;
        _rb2d.position = teleportPosition;
        if (negateVelocity) {
            _velocity = Vector2.zero;
        }

        // Only the local side relays. A receiver's Teleport relays again only where IsLocal holds.
        if (IsLocal) {
            RPCOther("RPCTeleport", teleportPosition, negateVelocity);
        }
    }

    [PunRPC]
    protected void RPCTeleport(Vector2 teleportPosition, bool negateVelocity) {
        Teleport(teleportPosition, negateVelocity);
    }
}

/*
 * A physics projectile made of several balls joined by a line renderer, which fires a limited
 * number of random rocket bursts in flight. On the owning client, Update draws the chain, starts
 * bursts and pushes the projectile along the current rocket direction. Landing or hitting a wall
 * or ceiling redirects the thrust. Ball positions are streamed through Photon, and remote clients
 * move each ball toward the last position they received.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class SplattaCannonProjectile : PhysicsProjectileComponent, IPunObservable
{
    public int AmountOfRockets = 3;
    public float MinTimeRocketFire = 1.0f;
    public float MaxTimeRocketFire = 2.0f;
    public float RocketPower = 5.0f;

    public float StartInterval = 0.5f;

    public List<GameObject> Balls = new List<GameObject>();
    public LineRenderer Chain;

    protected float _startTime = -1.0f;
    protected float _randDuration;
    protected bool _rocketsActive;

    private List<Vector3> _networkedPositions = new List<Vector3>();
    private List<float> _networkDistance = new List<float>();

    protected Vector2 _currentRocketDir = Vector2.zero;
    protected float _currentRocketStartTime = -1;

    protected void OnValidate()
    {
        if (Balls == null)
        {
            Balls = new List<GameObject>();
        }

        // Adding the root object keeps it among the chain points.
        if (Balls.Contains(gameObject) == false)
        {
            Balls.Add(gameObject);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _networkDistance.Clear();
        _networkedPositions.Clear();
        // Each ball gets one target slot and one distance slot, indexed like Balls; the serialize
        // and update loops rely on the lists matching in length.
        for (int i = 0; i < Balls.Count; i++)
        {
            _networkDistance.Add(0);
            _networkedPositions.Add(Balls[i].transform.position);
        }
    }

    protected void Update()
    {
        if (PhotonView.IsMine == false)
        {
            for (int i = 0; i < Balls.Count; i++)
            {
                // Example: a 2-unit gap at a send rate of 10 moves the ball 0.2 units per frame
                // until it arrives.
                Balls[i].transform.position = Vector3.MoveTowards(Balls[i].transform.position, _networkedPositions[i],
                    _networkDistance[i] * (1f / PhotonNetwork.SerializationRate));
                Chain?.SetPosition(i, Balls[i].transform.position);
            }
        }
        else
        {
            for (int i = 0; i < Balls.Count; i++)
            {
                Chain?.SetPosition(i, Balls[i].transform.position);
            }

            // The first burst waits StartInterval after Launch. After that, each burst lasts a
            // random duration and the next begins when it expires, until AmountOfRockets is spent.
            if (_rocketsActive == false && _startTime + StartInterval < Time.time)
            {
                FireRocket();
            }
            else if (_rocketsActive)
            {
                ApplyForce();

                if (_startTime + _randDuration < Time.time)
                {
                    FireRocket();
                }
            }
        }
    }

    public override void Launch(Vector2 pos, Vector2 velocity)
    {
        if (Chain == null)
        {
            Chain = GetComponentInChildren<LineRenderer>();
        }

        Chain.positionCount = Balls.Count;

        _physics = GetComponent<PhysicsComponent>();
        _physics.ApplyForce(velocity);

        _physics.OnLanded += ReverseThrust;
        _physics.OnHitWall += ReverseThrust;
        _physics.OnHitCeiling += ReverseThrust;

        _startTime = Time.time;
        _randDuration = Random.Range(MinTimeRocketFire, MaxTimeRocketFire);
    }

    protected void FireRocket()
    {
        if (AmountOfRockets <= 0)
        {
            return;
        }

        _rocketsActive = true;
        AmountOfRockets--;
        // The vector is a random point inside the unit circle, so both the direction and the
        // strength of each burst vary.
        _currentRocketDir = Random.insideUnitCircle;
        _startTime = Time.time;
        _randDuration = Random.Range(MinTimeRocketFire, MaxTimeRocketFire);
    }

    protected void ApplyForce()
    {
        _physics?.ApplyForce(_currentRocketDir * RocketPower);
    }

    protected void ReverseThrust(Collider2D collider, Vector2 collisionNormal, Vector2 velocity, Vector2 pos)
    {
        // The thrust follows the velocity that the physics component reports at the collision.
        _currentRocketDir = velocity.normalized;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo messageInfo)
    {
        if (stream.IsWriting)
        {
            // Positions are written and read in Balls order, so sender and receiver must list the
            // same balls.
            foreach (var cbomb in Balls)
            {
                stream.SendNext(cbomb.transform.position);
            }
        }
        else
        {
            for (int i = 0; i < Balls.Count; i++)
            {
                _networkedPositions[i] = (Vector3)stream.ReceiveNext();
                _networkDistance[i] = Vector3.Distance(Balls[i].transform.position, _networkedPositions[i]);
            }
        }
    }
    
    public override void DestroyProjectile()
    {
        // Only the owner destroys the networked object and unsubscribes the collision handlers.
        if (PhotonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
            _physics.OnLanded -= ReverseThrust;
            _physics.OnHitWall -= ReverseThrust;
            _physics.OnHitCeiling -= ReverseThrust;
        }
    }
}

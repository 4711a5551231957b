/*
 * A projectile that stays kinematic until Throw gives it gravity and a launch velocity. While it
 * flies, FixedUpdate turns it to face its velocity. A hit with the tip collider damages a
 * DamageableSurface and, if that surface allows it, pins the bow there with a HingeJoint. A hit
 * with the main body ends flight without attaching. Once the bow is attached or has landed,
 * aliveTime counts down and Kill scales it away and destroys it. The trail is held at
 * _stopedTrailPosition, which follows the bow only while it is flying.
 */
using DG.Tweening;
using Framework.Math;
using Framework.Physics;
using Framework.Audio;
using UnityEngine;

public class Bow : MonoBehaviour
{
    public float aliveTime = 3f;

    public Collider pointCollider;
    public Collider mainCollider;
    public TrailRenderer trail;
    public SequenceAudioEvent hitSound;

    /// <summary>
    /// Cleared by Kill so Update and FixedUpdate stop before the destroy tween finishes.
    /// </summary>
    private bool _alive = true;

    [HideInInspector]
    public Thrower owner;

    private Rigidbody _body;

    private bool _attached;
    private bool _canBeAttached;
    private bool _flying;
    private bool _throwed;

    private HingeJoint _joint;
    private Collider _attachedObject;

    private Vector3 _lastAttachPointPos;
    /// <summary>
    /// Velocity from the last LateUpdate. By the time a collision callback runs, the body's
    /// velocity already reflects the collision response, so hits report this value instead.
    /// </summary>
    private Vector3 _cachedVelocity;
    private Vector3 _stopedTrailPosition;

    public Vector3 Position
    {
        get
        {
            return _body.position;
        }
        set
        {
            _body.position = value;
        }
    }

    /// <summary>
    /// The bow starts kinematic so it can be placed or carried by code until Throw or
    /// EnablePhysics.
    /// </summary>
    private void Awake()
    {
        _body = GetComponent<Rigidbody>();
        trail.sortingLayerName = "Bows";
        trail.sortingOrder = -1000;
        _body.isKinematic = true;
    }

    public void Show()
    {
        var render = GetComponent<SpriteRenderer>();

        render.DOFade(0f, 0.3f).From();
        transform.DOScaleX(0f, 0.3f).From().SetEase(Ease.OutBack);
    }

    public void Kill()
    {
        _alive = false;

        transform.DOScaleX(0f, 0.3f).SetEase(Ease.InBack).OnComplete(()=>
        {
            Destroy(gameObject);
        }
        );
    }
    
    public void EnablePhysics()
    {
        _body.isKinematic = false;
    }

    /// <summary>
    /// The angle is in radians because it goes straight into Mathf.Cos and Mathf.Sin. For example,
    /// an angle of π/4 with vel 10 gives a velocity of about (7.07, 7.07, 0), which
    /// RotateTowardsVelocity turns into a 45° z rotation.
    /// </summary>
    public void Throw(float angle, float vel)
    {
        EnablePhysics();
        _flying = true;
        _throwed = true;
        _canBeAttached = true;

        // The trail is cleared and moved to the launch point so it does not draw a streak from its
        // previous position.
        trail.Clear();
        _stopedTrailPosition = transform.position;
        trail.transform.position = _stopedTrailPosition;

        _body.velocity = new Vector3(
            Mathf.Cos(angle) * vel,
            Mathf.Sin(angle) * vel,
            0f);
        _body.rotation = Quaternion.identity;

        _body.useGravity = true;

        RotateTowardsVelocity(_body.velocity);
    }

    private void RotateTowardsVelocity(Vector3 velocity)
    {
        var angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;

        _body.MoveRotation(Quaternion.Euler(0f, 0f, angle));
        // Angular velocity is zeroed so physics spin cannot fight the heading set here.
        _body.angularVelocity = Vector3.zero;
    }

    private void Update()
    {
        // The trail is re-pinned every frame, before the _alive check, so it stays put after the
        // bow lands, attaches or is killed.
        trail.transform.position = _stopedTrailPosition;

        if (_flying)
        {
            _stopedTrailPosition = transform.position;
        }

        if (!_alive)
            return;

        // The lifetime only runs down after a throw has ended, either stuck in something or
        // stopped by a body hit; a bow that has not been thrown never expires.
        if (_attached || (_throwed && !_flying))
        {
            aliveTime -= Time.deltaTime;
            if (aliveTime <= 0f)
            {
                Kill();
            }
        }

        // If the object the bow is stuck to has been destroyed, the joint is removed. The bow is
        // then under gravity again, and its lifetime keeps counting because _throwed is still set.
        if (_attached && _attachedObject == null)
        {
            Destroy(_joint);
            _joint = null;
            _attachedObject = null;
            _attached = false;
        }
    }

    private void FixedUpdate()
    {
        if (!_alive)
            return;

        var velocity = _body.velocity;

        if (velocity.magnitude > Mathf.Epsilon && 
            !_attached && _flying && _canBeAttached)
        {
            RotateTowardsVelocity(velocity);
        }

        _lastAttachPointPos = pointCollider.bounds.center;
    }

    private void LateUpdate()
    {
        _cachedVelocity = _body.velocity;
    }

    /// <summary>
    /// Ignored when already attached or still kinematic, so only a thrown, physics-driven bow can
    /// stick.
    /// </summary>
    public void AttachTo(Collider other, Vector3 point)
    {
        if (_attached || _body.isKinematic)
            return;

        _attached = true;
        _flying = false;
        _canBeAttached = false;

        _body.collisionDetectionMode = CollisionDetectionMode.Discrete;

        // The bow moves to the Void layer as it attaches.
        gameObject.layer = LayerMask.NameToLayer("Void");
        _joint = gameObject.AddComponent<HingeJoint>();
        _joint.connectedBody = other.attachedRigidbody;
        _joint.useLimits = true;
        _joint.useSpring = true;
        // A soft spring and narrow limits of -8° to 3° around the z axis let the stuck bow wobble
        // slightly.
        _joint.spring = new JointSpring()
        {
            damper = 1f,
            spring = 20f,
        };
        _joint.limits = new JointLimits()
        {
            min = -8f,
            max = 3f,
        };
        _joint.axis = new Vector3(0, 0f, 1f);
        _joint.enablePreprocessing = false;
        _joint.autoConfigureConnectedAnchor = true;
        // The anchor is the contact point converted into the bow's local space, so the joint holds
        // the bow at the spot the tip hit.
        _joint.anchor = gameObject.transform.InverseTransformPoint(point);
        _joint.enableCollision = false;

        _attachedObject = other;
        _stopedTrailPosition = trail.transform.position;
    }

    /// <summary>
    /// Trigger colliders take damage but never attach the bow, and this can fire more than once
    /// while the bow is in flight.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        var surface = other.GetComponent<DamageableSurface>();
        if (surface && _flying && !_attached)
        {
            surface.OnDamage(pointCollider.bounds.center, _cachedVelocity, mainCollider, other);
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.collider.tag == "Killzone")
        {
            Destroy(gameObject);
            return;
        }

        // Only contact by the tip collider counts as a hit. The hit sound plays even when the
        // collider has no DamageableSurface.
        if (CollisionUtils.HasContactWithCollider(other, pointCollider))
        {
            if (_attached || !_throwed || !_canBeAttached || !_flying)
                return;

            var closestPoint = other.collider.ClosestPoint(pointCollider.bounds.center);

            var surface = other.collider.GetComponent<DamageableSurface>();
            if (surface)
            {
                surface.OnDamage(closestPoint, _cachedVelocity, mainCollider, other.collider);
                if (surface.Attachable)
                {
                    AttachTo(other.collider, pointCollider.bounds.center);
                }
            }

            hitSound.Play();
        }

        // This is checked after the tip contact. If both colliders touch in the same collision,
        // the tip can attach first; a body-only hit ends flight so the bow can no longer stick
        // anywhere.
        if (CollisionUtils.HasContactWithCollider(other, mainCollider) &&
            _flying)
        {
            _canBeAttached = false;
            _flying = false;
        }
    }
}

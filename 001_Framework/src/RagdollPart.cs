/*
 * A ragdoll body part that reports bow hits to its parent Thrower. It stops colliding with the
 * projectile, sprays blood back along the incoming direction, and pushes its own rigidbody by the
 * projectile velocity.
 */
using Framework.Math;
using UnityEngine;

public class RagdollPart : DamageableSurface
{
    public float hitPoints = 50f;

    private Thrower _owner;

    public RagdollPart()
    {

    }

    private void Awake()
    {
        _owner = GetComponentInParent<Thrower>();
    }

    public override void OnDamage(Vector3 point, Vector3 projectileVelocity, Collider projectileCollider, Collider thisCollider)
    {
        // Collision with this projectile is ignored from now on, so the same bow does not hit the
        // owner again.
        _owner.IgnoreCollisionWith(projectileCollider);

        ParticleFx.inst.AddBloodParticles(point, Vector2Utils.Angle(-projectileVelocity));

        _owner.OnGotDamage(point, projectileVelocity, this, thisCollider);
        // The impulse equals the projectile's velocity, applied at the hit point, so off-center
        // hits also spin the part.
        thisCollider.attachedRigidbody.AddForceAtPosition(projectileVelocity * 1f, point, ForceMode.Impulse);
    }
}

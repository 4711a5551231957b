/*
 * Wall surface that, when damaged, spawns debris particles at the hit point, aimed along the
 * reverse of the projectile's velocity.
 */
using Framework.Math;
using TMPro;
using UnityEngine;

public class Wall: DamageableSurface
{
    public override void OnDamage(Vector3 point, Vector3 projectileVelocity, Collider projectileCollider, Collider thisCollider)
    {
        ParticleFx.inst.AddDebrisParticles(point,  Vector2Utils.Angle(-projectileVelocity));
    }
}

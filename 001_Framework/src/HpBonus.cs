/*
 * A surface that bows cannot stick to. Hitting it restores the tower Hp of the bow's thrower,
 * plays particles and a heal sound, then destroys itself, and BonusManager drops it from its list.
 */
using Framework.Audio;
using Framework.View;
using UnityEngine;

public class HpBonus : DamageableSurface
{
    public AudioClip healSound;

    public HpBonus()
    {

    }
    public override bool Attachable { get { return false; } }

    public override void OnDamage(Vector3 point, Vector3 projectileVelocity, Collider projectileCollider, Collider thisCollider)
    {
        // projectileCollider is the bow's main collider, so its GameObject carries the Bow and its
        // owner.
        var bow = projectileCollider.gameObject.GetComponent<Bow>();
        bow.owner.tower.RestoreHp();

        ParticleFx.inst.AddGotHpParticles(transform.position);
        ParticleFx.inst.AddHealParticles(bow.owner.bottomPoint.position);

        AudioPlayer2D.PlaySound(healSound);

        Destroy(gameObject);
    }
}

/*
 * Base for anything a bow can hit: by default it accepts attachment, and its damage handler does
 * nothing.
 */
using UnityEngine;

public class DamageableSurface : MonoBehaviour
{
    public DamageableSurface()
    {

    }
    public virtual bool Attachable { get { return true; } }

    public virtual void OnDamage(Vector3 point, Vector3 projectileVelocity, Collider projectileCollider, Collider thisCollider)
    {
        
    }
}

using UnityEngine;

namespace Framework.Physics
{
    public static class CollisionUtils
    {
        /// <summary>
        /// True when any contact point of the collision touches the given collider, on either side.
        /// </summary>
        public static bool HasContactWithCollider(Collision collision, Collider collider)
        {
            foreach (ContactPoint contact in collision.contacts)
            {
                if (contact.thisCollider == collider || contact.otherCollider == collider)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

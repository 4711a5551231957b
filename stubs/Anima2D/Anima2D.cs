// Stand-in for the Anima2D bones and IK package: Bone2D, and IkCCD2D turning its bones each frame so the chain's end reaches the IK object.
using UnityEngine;

namespace Anima2D
{
    public class Bone2D : MonoBehaviour
    {
        // Along the bone's local x axis.
        public float length = 1f;

        public Vector3 endPosition
        {
            get { return transform.TransformPoint(Vector3.right * length); }
        }
    }

    // The IK object itself is the goal; target is the last bone of the chain of numBones bones.
    public abstract class Ik2D : MonoBehaviour
    {
        public Bone2D target;
        public int numBones = 1;
    }

    public class IkCCD2D : Ik2D
    {
        public int iterations = 10;

        // Cyclic coordinate descent in the XY plane: each bone, last first, turns so the end lies towards the goal.
        void LateUpdate()
        {
            if (target == null)
            {
                return;
            }
            Vector3 goal = transform.position;
            for (int i = 0; i < iterations; i++)
            {
                Transform bone = target.transform;
                for (int n = 0; n < numBones && bone != null; n++, bone = bone.parent)
                {
                    Vector3 toEnd = target.endPosition - bone.position;
                    Vector3 toGoal = goal - bone.position;
                    float turn = (Mathf.Atan2(toGoal.y, toGoal.x) - Mathf.Atan2(toEnd.y, toEnd.x)) * Mathf.Rad2Deg;
                    bone.rotation = Quaternion.AngleAxis(turn, Vector3.forward) * bone.rotation;
                }
            }
        }
    }
}

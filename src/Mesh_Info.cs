/*
 * Holds per-part settings read by MeshDamage, and detaches a part that has a Rigidbody once it no
 * longer has a HingeJoint, such as after the joint breaks.
 */
using UnityEngine;

public class Mesh_Info : MonoBehaviour
{
    public Vector3 folding_direction;
    public bool plastic, rigid;
    public HingeJoint HingeJoint;

    private Transform parent;

    void Start()
    {
        parent = transform.parent;
        if (GetComponent<Rigidbody>())
        {
            rigid = true;
        }
    }

    void FixedUpdate()
    {
        // Once the part is detached, its parent no longer matches the one cached in Start, so the
        // check stops.
        if (rigid && transform.parent == parent)
        {
            if (HingeJoint == null)
            {
                HingeJoint = GetComponent<HingeJoint>();
            }

            if (!HingeJoint)
            {
                transform.parent = null;
            }
        }
    }
}

/*
 * Forwards collisions on this collider to a MeshDamage and logs each one; unlike MeshDamage
 * itself, it does not skip Bullet-tagged hits.
 */
using UnityEngine;

public class MeshDamageCollider : MonoBehaviour
{
    public MeshDamage mesh_damage;

    void Start()
    {
    }

    void OnCollisionEnter(Collision col)
    {
        print("COLLISION!");
        mesh_damage.Collision_Start(col);
    }
}

/*
 * Deforms car body meshes around a collision point and applies matching health loss, a damage mark
 * and a knock to nearby wheels. Collision_Start runs the work as a coroutine so mesh edits can
 * span frames. Each accepted hit moves vertices near the first contact along its normal, plus
 * along any Mesh_Info folding direction. It then sets delay to 1 so that FixedUpdate blocks new
 * hits until it counts back to 0. max_distance is kept between hits, so the damage radius carries
 * over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MeshDamage : MonoBehaviour
{
    public bool Active;
    public Transform Model;
    public Car car;
    public Transform[] Destruct_Meshes;
    public AnimationCurve metall_impact_graph;
    public float delay;
    public float max_distance = 1;
    public float damage_multiply = 1;

    void Start()
    {
        car = GetComponent<Car>();
        Active = false;
        if (car.AI)
        {
            Active = false;
        }

        if (Active)
        {
            int x = 0;
            // Collects MeshRenderer transforms that are children of Model's children, plus their
            // direct children with renderers, into a buffer of 1000 that the model must not
            // exceed. The results are then copied into an array of exact size.
            Transform[] _meshes = new Transform[1000];
            for (int p = 0; p < Model.childCount; p++)
            {
                for (int i = 0; i < Model.GetChild(p).childCount; i++)
                {
                    if (Model.GetChild(p).GetChild(i).GetComponent<MeshRenderer>())
                    {
                        _meshes[x] = Model.GetChild(p).GetChild(i);
                        x++;
                        for (int a = 0; a < Model.GetChild(p).GetChild(i).childCount; a++)
                        {
                            if (Model.GetChild(p).GetChild(i).GetChild(a).GetComponent<MeshRenderer>())
                            {
                                _meshes[x] = Model.GetChild(p).GetChild(i).GetChild(a);
                                x++;
                            }
                        }
                    }
                }
            }

            Destruct_Meshes = new Transform[x];
            for (int y = 0; y < Destruct_Meshes.Length; y++)
            {
                Destruct_Meshes[y] = _meshes[y];
            }
        }
    }

    void FixedUpdate()
    {
        if (delay > 0)
        {
            // At 0.04 per physics step, a delay of 1 lasts about 25 steps.
            delay -= 0.04f;
        }
    }

    public void Collision_Start(Collision collision)
    {
        StartCoroutine(Collision(collision));
    }

    public IEnumerator Collision(Collision col)
    {
        if (Active && delay <= 0)
        {
            float force = col.impactForceSum.magnitude;
            // The radius scales with each hit and keeps the result: from 1, a hit of force 16
            // gives 1.5 and a second one 2.25, while a force of 0 halves it. The clamp keeps it
            // between 0.01 and 2.5.
            max_distance *= 0.5f + (force / 16);
            max_distance = Mathf.Clamp(max_distance, 0.01f, 2.5f);
            if (GetComponent<Car>().Driveble)
            {
                // Runs once, so only the first contact point is used.
                for (int i = 0; i < 1; i++)
                {
                    Vector3 diff_force = Vector3.zero;
                    int vert = 0;
                    Transform target_mesh = transform;
                    float last_dist = 100;
                    for (int p = 0; p < Destruct_Meshes.Length; p++)
                    {
                        if (Destruct_Meshes[p].gameObject.activeInHierarchy)
                        {
                            Mesh mesh = Instantiate(Destruct_Meshes[p].GetComponent<MeshFilter>()
                                .mesh);
                            Vector3[] verts = mesh.vertices;
                            Mesh_Info Mesh_Info = null;
                            bool body_mat = false;
                            for (int x = 0;
                                x < Destruct_Meshes[p].GetComponent<MeshRenderer>().materials.Length;
                                x++)
                            {
                                if (Destruct_Meshes[p].GetComponent<MeshRenderer>().materials[x].name
                                    .Contains("Body"))
                                {
                                    body_mat = true;
                                }
                            }

                            if (Destruct_Meshes[p].parent.GetComponent<Mesh_Info>())
                            {
                                Mesh_Info = Destruct_Meshes[p].parent.GetComponent<Mesh_Info>();
                            }
                            else
                            {
                                // Without a Mesh_Info on the parent, folding_direction is zero, so
                                // align is zero and only the push along the normal applies.
                                Mesh_Info = new Mesh_Info();
                            }

                            // Mesh_Info's folding direction is given in the car's local axes and
                            // is turned into a world vector here.
                            Vector3 align = transform.up * Mesh_Info.folding_direction.y +
                                            transform.right * Mesh_Info.folding_direction.x +
                                            transform.forward * Mesh_Info.folding_direction.z;
                            // Each active mesh waits 0.01 s before its vertices move, which
                            // spreads one hit over several frames.
                            yield return new WaitForSeconds(0.01f);
                            for (int x = 0; x < verts.Length; x++)
                            {
                                Vector3 vert_pos_trans = Destruct_Meshes[p].transform.TransformPoint(verts[x]);
                                float diff = Vector3.Distance(col.contacts[i].point, vert_pos_trans);
                                // Only vertices within max_distance / 1.4 of the contact move.
                                // Among those on meshes with a Body material, the nearest is
                                // remembered for the damage mark, starting from a distance of 100.
                                if (diff <= max_distance / 1.4f)
                                {
                                    Vector3 norm = col.contacts[i].normal.normalized / 6;
                                    float dist = Mathf.Clamp(diff, 0, max_distance / 1.4f);
                                    if (body_mat && diff < last_dist)
                                    {
                                        vert = x;
                                        target_mesh = Destruct_Meshes[p];
                                        last_dist = diff;
                                    }

                                    // For the push size, take max_distance 1, force 90,
                                    // damage_multiply 1 and dist 0.2. Then (0.625 - 0.2) × (90 /
                                    // 180) ≈ 0.21, times a random 0.7 to 1.3 and a normal scaled
                                    // to length 1/6, gives about 0.035 units.
                                    diff_force = -norm * ((max_distance / 1.6f) - dist) *
                                                 (force / (180 / damage_multiply)) *
                                                 Random.Range(0.7f, 1.3f);

                                    if (align.magnitude > 0)
                                    {
                                        // Folding adds a pull against align, shaped by
                                        // metall_impact_graph and read at dist as a fraction of
                                        // the radius, from 0 at the contact to 1 at its edge.
                                        diff_force -= align * (metall_impact_graph.Evaluate(dist /
                                                (max_distance / 1.4f)) / 5) *
                                                      (0.3f + (force / (120 / damage_multiply)) /
                                                              Random.Range(1f, 3f));
                                    }

                                    verts[x] =
                                        Destruct_Meshes[p].InverseTransformPoint(
                                            vert_pos_trans - diff_force);
                                }

                                mesh.vertices = verts;
                                Destruct_Meshes[p].GetComponent<MeshFilter>().mesh = mesh;
                                delay = 1;
                            }
                        }
                    }

                    // If no body vertex was in range, target_mesh is still this transform and vert
                    // is 0, so the mark comes from this object's own mesh if it has one.
                    if (target_mesh.GetComponent<MeshFilter>())
                    {
                        car.Create_Damage_Mark(target_mesh.GetComponent<MeshFilter>().mesh.uv[vert]);
                    }

                    if (col.collider)
                    {
                        if (col.collider.CompareTag("PlayerCollider"))
                        {
                            // Against a PlayerCollider-tagged collider, health drops only when the
                            // other car is faster, by impact/20 with no cap. Any other collider
                            // costs impact/20 capped at 5, so an impact of 60 costs 3 and one of
                            // 200 costs 5.
                            if (col.collider.transform.parent.GetComponent<Car>().Speed > car.Speed)
                            {
                                car.health -= col.impactForceSum.magnitude / 20;
                            }
                        }
                        else
                        {
                            car.health -= Mathf.Clamp(col.impactForceSum.magnitude / 20, 0, 5);
                        }
                    }

                    GameObject[] wheelRoots = new GameObject[4]
                    {
                        car.FL.transform.parent.gameObject, car.FR.transform.parent.gameObject,
                        car.RL.transform.parent.gameObject, car.RR.transform.parent.gameObject
                    };
                    for (int y = 0; y < wheelRoots.Length; y++)
                    {
                        // A wheel root within 0.6 of the contact is shifted by the impulse / 500
                        // and tilted randomly on each axis by up to impact/150 degrees, so an
                        // impact of 150 tilts it by up to 1 degree per axis.
                        if (Vector3.Distance(wheelRoots[y].transform.position, col.contacts[i].point) < 0.6f)
                        {
                            wheelRoots[y].transform.position += col.impactForceSum / 500;
                            wheelRoots[y].transform.eulerAngles += new Vector3(
                                Random.Range(-1f, 1f) * (col.impactForceSum.magnitude / 150),
                                Random.Range(-1f, 1f) * (col.impactForceSum.magnitude / 150),
                                Random.Range(-1f, 1f) * (col.impactForceSum.magnitude / 150));
                        }
                    }
                }
            }
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Bullet-tagged colliders never deform the mesh.
        if (!col.collider.CompareTag("Bullet"))
        {
            Collision_Start(col);
        }
    }
}

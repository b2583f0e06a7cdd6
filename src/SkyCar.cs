/*
 * A flying traffic car: the root moves straight along its forward axis at a random altitude and
 * speed, and a detached visual eases after it.
 */
using UnityEngine;
using UnityEngine.AI;

public class SkyCar : MonoBehaviour
{
    public NavMeshAgent navMeshAgent;
    public Transform visual;
    public float height, speed;
    public MeshRenderer meshRenderer;
    // Start is called before the first frame update
    void Start()
    {
        // The NavMeshAgent is kept off, and visual is unparented so it can trail the root instead
        // of moving rigidly with it.
        navMeshAgent.enabled = false;
        visual.parent = null;
        SetDestination();
    }

    public void SetDestination()
    {
        // Height 10–40 and speed 1–7 are picked anew on each call, and the visual snaps to the
        // root. The colour's value is at most 0.5, so the emission stays dim.
        height = Random.Range(10f, 40f);
        speed = Random.Range(1f, 7f);
        transform.position = new Vector3(transform.position.x, height, transform.position.z);
        visual.transform.position = transform.position;
        visual.transform.LookAt(transform.position + transform.forward * 5);
        Color newColor = Color.HSVToRGB(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 0.5f));
        for (int i = 0; i < meshRenderer.materials.Length; i++)
        {
            if (meshRenderer.materials[i].name.Contains("Body"))
            {
                meshRenderer.materials[i].SetColor("_EmissionColor", newColor);
            }
        }
    }

    void FixedUpdate()
    {
        // On each step the visual covers 10% of the gap and turns 7% toward a point 5 units ahead
        // of the root; the root moves 0.1×speed, so speed 5 gives 0.5 units per step.
        visual.transform.position = Vector3.Lerp(visual.transform.position, transform.position, 0.1f);
        Quaternion newRotation = Quaternion.LookRotation(transform.position + transform.forward * 5 - visual.transform.position, Vector3.up);
        visual.transform.rotation = Quaternion.Slerp(visual.transform.rotation, newRotation, 0.07f);
        transform.position += transform.forward * 0.1f * speed;
    }
}

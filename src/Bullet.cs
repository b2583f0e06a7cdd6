/*
 * Damages a car when this bullet hits a collider tagged PlayerCollider. It spawns a short-lived
 * impact effect if the hit is roughly in front of the main camera, then destroys the bullet.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public ParticleSystem impact_fx;
    public int damage;

    void Start()
    {

    }

    void FixedUpdate()
    {

    }

    private void OnCollisionEnter(Collision col)
    {
        if (col.collider.CompareTag("PlayerCollider"))
        {
            // Expects the Car component on the collider's parent, not on the collider itself.
            col.collider.transform.parent.GetComponent<Car>().health -= damage;
        }
        // An angle under 55 degrees between the camera's forward and the direction to the bullet
        // limits the effect to hits the camera is roughly facing.
        if (Vector3.Angle(Camera.main.transform.forward, transform.position - Camera.main.transform.position) < 55)
        {
            // The effect is pulled one unit toward the camera and oriented along the contact
            // normal.
            GameObject impact = Instantiate(impact_fx.gameObject, col.contacts[0].point - Camera.main.transform.forward * 1, Quaternion.LookRotation(col.contacts[0].normal));
            impact.GetComponent<ParticleSystem>().Emit(1);
            Destroy(impact, 1);
        }
        Destroy(gameObject);
    }
}

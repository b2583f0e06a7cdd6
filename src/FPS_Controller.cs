/*
 * Each physics step reads input axes, pitches the camera, yaws the body and pushes the Rigidbody
 * along its own right and forward axes.
 */
using UnityEngine;

public class FPS_Controller : MonoBehaviour
{
    public Transform cam;
    public float max_speed;
    public float speed;
    public Vector2 direction;
    public Vector2 look_direction;
    public Rigidbody rb;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        speed = rb.velocity.magnitude;
        direction = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        look_direction = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        cam.Rotate(Vector3.right*-look_direction.y);
        // Mouse X of 5 yaws the body 0.5 degrees, a tenth of the camera pitch rate.
        transform.Rotate(0,look_direction.x/10,0);
        // With max_speed zero or below, no force is ever added.
        if(speed < max_speed) {
            rb.AddForce(transform.right * direction.x + transform.forward * direction.y, ForceMode.Force);
        }
    }
}

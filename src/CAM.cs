/*
 * A chase camera that, on each physics step, follows a CAM-tagged target from behind with damped
 * yaw and sets its distance and height from the attached Car's drift angle. It adds pitch and roll
 * from drift and random shake scaled by the car's speed. A raycast between car and camera pulls
 * the camera in front of obstacles. The target, Car and Rigidbody are looked up lazily, and the
 * step returns early until both the target and the Car exist.
 */
using UnityEngine;

public class CAM : MonoBehaviour
{
    public Transform car;
    Vector3 rotationVector;
    public float steerangle;

    public float distance = 6.4f;
    public float height = 1.4f;
    public float rotationDamping = 3f;
    public float heightDamping = 2f;
    public float zoomRacio = 0.5f;

    Vector3 targetpos;
    float d_angle;
    public int camera_mode;

    Car camCarAttached;

    public Rigidbody car_rigid;

    GameObject camTarget;

    public float drift_angle; public float dist_offset;
    public float cam_shake;

    void Start()
    {
        camera_mode = 0;
    }

    void FixedUpdate()
    {
        if (camTarget == null)
        {
            // The tag search repeats every physics step until an object is found.
            camTarget = GameObject.FindGameObjectWithTag("CAM");
        }

        if (camTarget != null && car == null)
        {
            car = camTarget.transform;
        }

        if (camCarAttached == null)
        {
            try
            {
                // The target is expected two levels below the object that carries Car and
                // Rigidbody; a missing parent throws, and the exception only prints when the
                // prints pref is 0.
                camCarAttached = car.parent.parent.GetComponent<Car>();
                car_rigid = car.parent.parent.GetComponent<Rigidbody>();
            }
            catch (System.Exception)
            {
                if (PlayerPrefs.GetInt("prints") == 0)
                {
                    print("error");
                }
            }
        }

        if (car == null || !camCarAttached)
        {
            return;
        }
        // Drifting past 10 degrees eases toward a farther, higher view; otherwise the camera eases
        // back in, 7% per step.
        if (Mathf.Abs(camCarAttached.drift_angle) > 10)
        {
            distance = Mathf.Lerp(distance, 4.1f, 0.07f);
            height = Mathf.Lerp(height, 0.75f, 0.07f);
            rotationDamping = 3.1f;
        }
        else
        {
            distance = Mathf.Lerp(distance, 3.9f, 0.07f);
            height = Mathf.Lerp(height, 0.6f, 0.07f);
            rotationDamping = 3.5f;
        }
        if (camCarAttached.FreeView)
        {
            rotationDamping = 15.5f;
        }

        {
            Vector3 wantedPosition;

            float wantedAngle = rotationVector.y;
            float wantedHeight = car.position.y + height;

            float currentAngle = transform.eulerAngles.y;
            float currentHeight = transform.position.y;

            // Dividing by 60 turns the damping rate into a per-step fraction, so 3.5 moves about
            // 6% of the remaining yaw each step.
            currentAngle = Mathf.LerpAngle(currentAngle, wantedAngle, rotationDamping / 60);
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping / 60);

            Quaternion currentRotation = Quaternion.Euler(0, currentAngle, 0);

            wantedPosition = car.position;
            wantedPosition -= currentRotation * Vector3.forward * distance;
            wantedPosition.y = car.position.y + car.up.y * height;
            transform.position = wantedPosition;

            transform.LookAt(car);
            drift_angle = Mathf.Lerp(drift_angle, camCarAttached.drift_angle, 0.1f);
            cam_shake = camCarAttached.Speed / 30000;
            // The wanted yaw is stored after use, so the camera chases the car's yaw from the
            // previous step.
            rotationVector.y = car.eulerAngles.y;
            // A drift of 30 degrees gives a target of -10 (clamped to ±12), approached 6% per
            // step; this value is then used for both pitch and roll.
            d_angle = Mathf.Lerp(d_angle, -Mathf.Clamp(camCarAttached.drift_angle / 3, -12, 12), 0.06f);
            transform.localEulerAngles += new Vector3(Mathf.Abs(d_angle / 12), 0, d_angle / 10);
            // The shake range is speed / 30000, so a speed of 3000 jitters the camera by up to 0.1
            // units sideways and vertically.
            transform.position += transform.right * Random.Range(-cam_shake, cam_shake) + transform.up * Random.Range(-cam_shake, cam_shake);

            RaycastHit hit;
            float rayLength = Vector3.Distance(transform.position, car.position);

            // The ray starts near the car, since forward points at it after LookAt, and is cast
            // back toward the camera over their full distance.
            if (Physics.Raycast(new Ray(transform.position + transform.forward * (rayLength), transform.forward * (-0.1f)), out hit, rayLength))
            {
                bool isHit = true;

                if (hit.collider.CompareTag("Player") || hit.collider.CompareTag("PlayerCollider") || hit.collider.isTrigger)
                {
                    isHit = false;
                }

                if (hit.collider.transform.parent != null && hit.collider.transform.parent.CompareTag("Player"))
                {
                    isHit = false;
                }

                if (isHit)
                {
                    // The camera moves just in front of the obstacle and rises more the closer the
                    // hit is to the car: a hit 2 units away with distance 4 adds 0.5 up.
                    transform.position = hit.point + transform.forward * 0.25f + Vector3.up * (1.0f - Vector3.Distance(car.position, hit.point) / distance);
                }
            }
        }
    }

    void Update()
    {

    }
}

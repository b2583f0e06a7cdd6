/*
 * Keeps this object over the main camera each frame, following its x and z while holding its own
 * height; the camera is looked up once in Start.
 */
using UnityEngine;

public class CustomSky : MonoBehaviour
{
    Camera cam;

    void Start()
    {
        cam = Camera.main;
        transform.position = new Vector3(cam.transform.position.x, transform.position.y,
            cam.transform.position.z);
    }

    void Update()
    {
        transform.position = new Vector3(cam.transform.position.x, transform.position.y,
            cam.transform.position.z);
    }
}

/*
 * Each frame, copies the WheelCollider's simulated world pose onto the visible wheel mesh, so the
 * model follows suspension, steering and spin.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class TrafficCarWheel : MonoBehaviour
    {
        [SerializeField] private WheelCollider wheel;
        [SerializeField] private Transform wheelBodyTransform;

        public WheelCollider Wheel { get => wheel; }
        public Transform WheelBodyTransform { get => wheelBodyTransform; }

        void Update()
        {
            wheel.GetWorldPose (out Vector3 position, out Quaternion rotation);

            wheelBodyTransform.position = position;
            wheelBodyTransform.rotation = rotation;
        }
    }
}

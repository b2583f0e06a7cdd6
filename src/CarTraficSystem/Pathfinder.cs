/*
 * Keeps this object on a target transform every physics step. When its trigger enters a collider
 * whose parent holds a PathPoint, it asks the traffic controller to spawn a car there. Colliders
 * without a parent are ignored.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class Pathfinder : MonoBehaviour
    {
        [SerializeField] private TrafficController trafficController;
        [SerializeField] private Transform targetTransform;


        private void FixedUpdate ()
        {
            if (targetTransform != null)
                transform.position = targetTransform.position;
        }

        private void OnTriggerEnter (Collider other)
        {
            if (other.transform.parent == null)
                return;

            var hittedPathPoint = other.transform.parent.GetComponent<PathPoint> ();

            if (hittedPathPoint != null)
                trafficController.InstantiateCarInPoint(hittedPathPoint);
        }
    }
}

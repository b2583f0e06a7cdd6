/*
 * A node of the traffic graph. It lists the points a car may head to next, flags whether cars may
 * spawn here, and names a renderer for visibility checks. While a TrafficCar collider stays in its
 * trigger and the car's pivot is within the collider radius, it raises the car-entered event on
 * the shared PathSystemEvents asset every physics step.
 */
using System.Linq;
using UnityEngine;

namespace CarTraficSystem
{
    [RequireComponent(typeof(SphereCollider))]
    public class PathPoint : MonoBehaviour
    {
        [SerializeField] PathSystemEvents pathSystemEvents;
        [SerializeField] private PathPoint[] connectedPoints;
        /// <summary>
        /// Used only until Awake replaces it with the required SphereCollider's radius.
        /// </summary>
        private float colliderRadius = 2;

        [SerializeField] private MeshRenderer toCheckVisibleMeshRenderer;
        [SerializeField] private bool allowSpawnInPoint = false;

        public PathPoint[] ConnectedPoints { get => connectedPoints; }
        public Vector3 Position { get => transform.position; }
        public MeshRenderer ToCheckVisibleMeshRenderer { get => toCheckVisibleMeshRenderer; }
        public bool AllowSpawnInPoint { get => allowSpawnInPoint; }

        private void Awake ()
        {
            colliderRadius = GetComponent<SphereCollider>().radius;
        }

        public int CountNumberOfCarsInPoint ()
        {
            // Counts overlapping colliders whose own GameObject carries a TrafficCar, so a car
            // object with two such colliders counts as two.
            return Physics.OverlapSphere(transform.position, colliderRadius).Count(hitCollider => hitCollider.gameObject.GetComponent<TrafficCar>() != null);
        }

        private void OnTriggerStay (Collider other)
        {
            GameObject otherGameobject = other.gameObject;
            var carComponent = otherGameobject.GetComponent<TrafficCar>();
            if (carComponent == null)
                return;
            
            // The trigger fires as soon as colliders touch; this pivot-distance test holds the
            // event back until the car's center is within the radius.
            if (Vector3.Distance (transform.position, other.transform.position) > colliderRadius)
                return;

            pathSystemEvents.InvokeOnCarEnterInPointEvent(new PointToCar(this, carComponent));
        }
    }
}

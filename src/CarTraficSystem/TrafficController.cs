/*
 * Spawns, tracks and recycles traffic cars, and routes them through the path graph.
 * InstantiateCarInPoint takes a pooled car, places it on an allowed point and adds it to a set.
 * Above the cap, every car not currently seen goes back to the pool. On each car-entered event,
 * the car gets a random connected point as its next target, or none at a dead end. ToggleTraffic
 * turns the paths on or off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CarTraficSystem
{
    public class TrafficController : MonoBehaviour
    {
        [SerializeField] private Camera playerCamera;
        [SerializeField] private PathSystemEvents pathSystemEvents;
        [SerializeField] private TrafficCarsPool trafficCarsPool;
        [SerializeField] private int maxCarsCountInMap;
        [SerializeField] private float allowSpawnRadius;
        [SerializeField] private GameObject trafficPaths;

        /// <summary>
        /// Can hold destroyed cars, which compare equal to null; both loops skip them.
        /// </summary>
        private HashSet<TrafficCar> instCars = new HashSet<TrafficCar>();

        private void Awake ()
        {
            pathSystemEvents.OnCarEnterInPointAddListner(WhenCarReachedThePoint);
        }

        public void InstantiateCarInPoint (PathPoint pathPoint)
        {
            if (!CanBeSpawned(pathPoint))
                return;

            var pooledCar = trafficCarsPool.GetPooledObject();
            var pooledCarTransform = pooledCar.transform;
            var pathPointTransform = pathPoint.transform;

            // Lifted one unit above the point and given the point's rotation, so the car faces
            // along the path.
            pooledCarTransform.position = pathPointTransform.position + new Vector3(0, 1, 0);
            pooledCarTransform.rotation = pathPointTransform.rotation;
            pooledCar.ResetCar();
            instCars.Add(pooledCar);

            // Only unseen cars are culled, so the set can stay above the cap while many cars are
            // on screen.
            if (instCars.Count > maxCarsCountInMap)
                CheckAndDeactivateInvisibleCars();
        }

        private void CheckAndDeactivateInvisibleCars ()
        {
            HashSet<TrafficCar> newCars = new HashSet<TrafficCar>();

            foreach (var car in instCars)
            {
                if (car == null)
                    continue;

                if (!car.VisibleChecker.Visible)
                    trafficCarsPool.ReturnToPool (car);
                else
                    newCars.Add (car);
            }
            instCars = newCars;
        }

        private bool CanBeSpawned (PathPoint pathPoint)
        {
            // A spawn is allowed in two cases. The point allows spawning and its renderer is
            // off-camera, even if the point is occupied. Or, whatever the flag, the point is
            // farther than allowSpawnRadius from the camera and no car collider overlaps it.
            return ( pathPoint.AllowSpawnInPoint && !playerCamera.IsObjectVisible(pathPoint.ToCheckVisibleMeshRenderer) ) || (Vector3.Distance (pathPoint.Position, playerCamera.transform.position) > allowSpawnRadius && pathPoint.CountNumberOfCarsInPoint() <= 0);
        }

        private void WhenCarReachedThePoint (PointToCar pointToCar)
        {
            var connectedPoints = pointToCar.Point != null ? pointToCar.Point.ConnectedPoints : null;

            if (pointToCar.Point == null || connectedPoints == null || connectedPoints.Length == 0)
            {
                // A null target makes TrafficCar brake to a stop.
                pointToCar.Car.TargetTransform = null;
                return;
            }

            // The integer Random.Range excludes its upper bound, so three connections give an
            // index of 0–2. A null entry leaves the car's previous target in place.
            PathPoint newPoint = connectedPoints[ Random.Range(0, connectedPoints.Length) ];

            if (newPoint != null)
                pointToCar.Car.TargetTransform = newPoint.transform;
        }

        public void ToggleTraffic (bool toggle)
        {
            // Deactivating the path objects also stops their triggers from sending arrival events.
            trafficPaths.SetActive(toggle);

            if (!toggle)
                DeactivateAllCars();
        }

        private void DeactivateAllCars ()
        {
            foreach (var car in instCars)
            {
                if (car == null )
                    continue;

                // Visible cars stay active but leave the set, so they no longer count toward the
                // cap. Cars the pool refuses are destroyed, object and all.
                if (!car.VisibleChecker.Visible && !trafficCarsPool.ReturnToPool(car))
                {
                    if (car != null)
                        Destroy(car.gameObject);
                }
                   
            }
            instCars = new HashSet<TrafficCar>();
        }
    }
}

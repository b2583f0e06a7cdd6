/*
 * Holds an inspector-assigned array of path points and exposes it through a getter.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class Path : MonoBehaviour
    {
        [SerializeField] private PathPoint[] pathPoints;
        public PathPoint[] PathPoints { get => pathPoints; }
    }
}

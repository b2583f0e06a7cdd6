/*
 * Draws editor gizmos for the inspector-listed paths. For each path it walks outward from every
 * listed point through the connection graph. At each point it draws a sphere, plus a forward ray
 * raised two units, then a line to each non-null neighbour before recursing into it. A set of
 * drawn points stops the walk from looping on cycles.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CarTraficSystem
{
    public class GizmoPathVizualizer : MonoBehaviour
    {
        [SerializeField] private Color pathColor;
        [SerializeField] private Color directionColor;

        [SerializeField] private Path[] pathsToVisualize;
        private HashSet<PathPoint> renderedPoints;

        private void OnDrawGizmos()
        {
            DrawAllPaths();
        }

        private void DrawAllPaths()
        {
            Gizmos.color = pathColor;
            foreach (var path in pathsToVisualize)
                DrawPath(path);
        }

        private void DrawPath(Path path)
        {
            // The set is rebuilt per path, so a point shared by two paths is drawn once for each
            // path.
            renderedPoints = new HashSet<PathPoint>();

            foreach (var point in path.PathPoints)
                DrawPoint(point);
        }

        private void DrawPoint(PathPoint pathPoint)
        {
            if (pathPoint == null)
                return;

            if (renderedPoints.Contains(pathPoint))
                return;
            renderedPoints.Add(pathPoint);

            Gizmos.color = directionColor;
            Gizmos.DrawRay(pathPoint.transform.position + new Vector3(0, 2, 0), pathPoint.transform.forward);
            // The color is restored here so the sphere and the connection lines below use the path
            // color, not the direction color.
            Gizmos.color = pathColor;
            Gizmos.DrawSphere(pathPoint.Position, 1);

            foreach (var point in pathPoint.ConnectedPoints)
            {
                if (point != null)
                {
                    Gizmos.DrawLine(pathPoint.Position, point.Position);
                    DrawPoint(point);
                }
            }
        }
    }
}

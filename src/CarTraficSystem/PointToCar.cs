/*
 * Pairs a path point with the traffic car that reached it, as the event argument.
 */
namespace CarTraficSystem
{
    public class PointToCar
    {
        public PathPoint Point { get; set; }
        public TrafficCar Car { get; set; }
        public PointToCar (PathPoint point, TrafficCar car)
        {
            Point = point;
            Car = car;
        }
    }
}

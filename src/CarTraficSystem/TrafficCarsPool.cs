/*
 * Binds the generic RandomObjectPool to TrafficCar, adding nothing of its own.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class TrafficCarsPool : Patterns.RandomObjectPool<TrafficCar>
    {
    }
}

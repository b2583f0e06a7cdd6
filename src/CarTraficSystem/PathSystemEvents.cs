/*
 * A ScriptableObject asset that relays the car-entered-point event. Path points raise it, and
 * listeners such as the traffic controller subscribe through the add and remove methods, which
 * ignore null handlers.
 */
using UnityEngine;

namespace CarTraficSystem
{
    [CreateAssetMenu(fileName = "PathSystemEvents", menuName = "ScriptableObjects/PathSystemEvents", order = 0)]
    public class PathSystemEvents : ScriptableObject
    {
        event System.Action<PointToCar> OnCarEnterInPoint;
        public void OnCarEnterInPointAddListner (System.Action<PointToCar> listner)
        {
            if (listner != null)
                OnCarEnterInPoint += listner;
        }

        public void OnCarEnterInPointRemoveListner (System.Action<PointToCar> listner)
        {
            if (listner != null && OnCarEnterInPoint != null)
                OnCarEnterInPoint -= listner;
        }

        public void InvokeOnCarEnterInPointEvent (PointToCar argument)
        {
            // With no subscribers, raising the event does nothing.
            OnCarEnterInPoint?.Invoke(argument);
        }
    }
}

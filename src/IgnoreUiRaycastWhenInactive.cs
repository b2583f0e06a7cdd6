/*
 * Lets UI raycasts hit this object only while it is active in the hierarchy.
 */
using UnityEngine;

public class IgnoreUiRaycastWhenInactive : MonoBehaviour, ICanvasRaycastFilter
{
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => gameObject.activeInHierarchy;
}

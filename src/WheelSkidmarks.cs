using UnityEngine;

/// <summary>
/// Sits on a wheel collider; the skid marks themselves are drawn by the renderer, so this only
/// holds whether they are on.
/// </summary>
public class WheelSkidmarks : MonoBehaviour
{
}

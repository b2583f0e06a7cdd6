/*
 * Tests whether a renderer's world bounds intersect the camera's view frustum.
 */
using UnityEngine;

public static class CameraExtensions
{
    public static bool IsObjectVisible(this Camera camera, Renderer renderer) => 
        GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(camera), renderer.bounds);
}

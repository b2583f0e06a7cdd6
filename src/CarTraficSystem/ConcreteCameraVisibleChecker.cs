/*
 * Each frame, logs whether the assigned camera reports the assigned renderer as visible.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class ConcreteCameraVisibleChecker : MonoBehaviour
    {
        [SerializeField] private Camera camera;
        [SerializeField] private Renderer renderer;
        private void Update() {
            print(camera.IsObjectVisible(renderer));
        }
    }
}

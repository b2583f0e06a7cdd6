/*
 * Tracks whether this object's renderer is currently seen by any camera, using Unity's visibility
 * callbacks; the value starts false.
 */
using UnityEngine;

namespace CarTraficSystem
{
    public class VisibleChecker : MonoBehaviour
    {
        public bool Visible { get; private set; }

        private void OnBecameVisible ()
        {
            Visible = true;
        }

        private void OnBecameInvisible ()
        {
            Visible = false;
        }
    }
}

/*
 * Forwards each color chosen in the color picker to the menu's selected color and reset routine.
 * It also holds the menu's paint_mod flag on until no touch and no left mouse button is held. The
 * handler is subscribed in Start, so selections made before Start are not forwarded.
 */
using System.Collections;
using UnityEngine;

namespace ColorPicker
{
    public class CarPaintController : MonoBehaviour
    {
        [SerializeField] 
        private ColorPicker colorPicker;
        
        [SerializeField] 
        private Menu menu;
        
        
        private void Start()
        {
            colorPicker.OnNewColorSelected += OnNewColorSelected;
        }
        
        public void ResetColorToWhite()
        {
            colorPicker.SelectedColor = Color.white;
        }
    
        private void OnNewColorSelected(Color color)
        {
            LockCameraWhileTouchesCountNotZero();
            menu.selectedColor = color;
            menu.ResetColor();
        }

        private void LockCameraWhileTouchesCountNotZero()
        {
            // Stopping an earlier wait first means only the latest selection's coroutine clears
            // paint_mod.
            StopAllCoroutines();
            
            menu.paint_mod = true;

            StartCoroutine(UnlockCameraIfZeroTouches());
        }
        
        private IEnumerator UnlockCameraIfZeroTouches()
        {
            // Touches and the left mouse button are both checked, so the flag stays set for either
            // kind of input.
            while (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                yield return null;
            }

            menu.paint_mod = false;
        }
    }
}

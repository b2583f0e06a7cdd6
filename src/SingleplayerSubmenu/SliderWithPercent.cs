/*
 * Pairs a UI Slider with a text label; setting Value moves the slider and writes the same value as
 * a percentage.
 */
namespace SingleplayerSubmenu
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SliderWithPercent : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        [SerializeField] private Text percentText;
        public float Value
        {
            get => slider.value;
            set
            {
                slider.value = value;
                // Formats slider.value after assignment, so the text shows the value as the slider
                // clamped it; "P2" multiplies by 100, turning 0.25 into 25.00 %.
                percentText.text = string.Format("{0:P2}", slider.value);
            }
        }
    }
}

/*
 * Picks a color from a saturation/value square combined with a hue slider. While a touch or the
 * left mouse button is down over the palette, the pointer's local position becomes saturation (x)
 * and value (y) at the current hue. The indicator moves there and takes that color, and
 * OnNewColorSelected listeners are told. Moving the slider sets the hue, retints the palette, and
 * keeps the selected color's saturation and value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ColorPicker
{
    public class ColorPicker : MonoBehaviour
    {
        [SerializeField] private Image paletteImage;
        [SerializeField] private RectTransform paletteRect;
        [SerializeField] private Slider hueSlider;
        [SerializeField] private Image colorIndicator;

        [SerializeField] private Canvas canvas;

        private float rectWidth;
        private float rectHeight;

        private PointerEventData pointerEventData;
        private Vector2 imagePosition;

        private RectTransform colorIndicatorRectTransform;

        /// <summary>
        /// A hue of 1 gives the same red as 0 in HSVToRGB.
        /// </summary>
        private float imageColorH = 1;

        private Color selectedColor = Color.white;
        /// <summary>
        /// Setting the property notifies listeners and recolors the indicator, but does not move
        /// it.
        /// </summary>
        public Color SelectedColor { get => selectedColor; set { selectedColor = value; OnNewColorSelected?.Invoke(selectedColor); UpdateColorIndicatorColor(selectedColor); } }

        public System.Action<Color> OnNewColorSelected;

        void Start()
        {
            colorIndicatorRectTransform = colorIndicator.rectTransform;
            // The size is read once, so later resizing of the palette rect is not reflected in the
            // mapping.
            rectWidth = paletteRect.rect.width;
            rectHeight = paletteRect.rect.height;


            hueSlider.onValueChanged.AddListener(OnSliderValueCanged);
        }

        void Update()
        {
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                if (PointInImgRect(Input.mousePosition))
                {
                    Vector2 imgLocalPoint = GetLocalPointInImgRect(Input.mousePosition);
                    // Shifting by half the size and dividing maps a center-pivot local point onto
                    // 0–1. For example, with a width of 200, x = -100 gives 0 and x = 50 gives
                    // 0.75.
                    Vector2 colorPosition = new Vector2((0.5f * rectWidth + imgLocalPoint.x) / rectWidth, (0.5f * rectHeight + imgLocalPoint.y) / rectHeight);


                    // Writes the field, not the property, so listeners are notified once, below.
                    selectedColor = Color.HSVToRGB(imageColorH, colorPosition.x, colorPosition.y);
                    UpdateColorIndicatorColor(selectedColor);
                    UpdateColorIndicatorPosition(imgLocalPoint);

                    // Fires every frame while the pointer is held inside, even if the color did
                    // not change.
                    OnNewColorSelected?.Invoke(SelectedColor);
                }
            }
        }

        private bool PointInImgRect(Vector2 screenPoint)
        {
            if (canvas.renderMode == RenderMode.WorldSpace)
                return RectTransformUtility.RectangleContainsScreenPoint(paletteRect, screenPoint, canvas.worldCamera);
            else
                return RectTransformUtility.RectangleContainsScreenPoint(paletteRect, screenPoint);
        }

        private Vector2 GetLocalPointInImgRect(Vector2 screenPoint)
        {
            // Screen-space canvases pass a null camera; world-space canvases need their own camera
            // for the conversion.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRect, screenPoint, canvas.renderMode == RenderMode.WorldSpace ? canvas.worldCamera : null, out Vector2 imgLocalPoint);
            return imgLocalPoint;
        }

        private void OnSliderValueCanged(float value)
        {
            imageColorH = value;
            paletteImage.color = Color.HSVToRGB(imageColorH, 0, 1);


            Color.RGBToHSV(SelectedColor, out float selectedH, out float selectedS, out float selectedV);
            SelectedColor = Color.HSVToRGB(imageColorH, selectedS, selectedV);

            UpdateColorIndicatorColor(selectedColor);
            // Overrides the white tint set at 673, so the palette ends at the hue at full
            // saturation and brightness.
            UpdatePaletteImageColor(Color.HSVToRGB(imageColorH, 1, 1));

            OnNewColorSelected?.Invoke(selectedColor);
        }

        private void UpdateColorIndicatorColor(Color newColor)
        {
            colorIndicator.color = newColor;
        }

        private void UpdateColorIndicatorPosition(Vector2 newPosition)
        {
            colorIndicatorRectTransform.anchoredPosition = newPosition;
        }

        private void UpdatePaletteImageColor(Color newColor)
        {
            paletteImage.color = newColor;
        }
    }
}

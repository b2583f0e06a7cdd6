/*
 * Shrinks each daily reward cell every frame by its distance from the viewport centre, and sets
 * the scroll position that brings a given cell into view. Content and viewport widths are cached
 * once in Start, so later resizing is not picked up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DailyReward
{
    public class ScrollCellsController : MonoBehaviour
    {
        [SerializeField]
        private DailyRewardCell[] cells;

        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform contentRectTransform;
        [SerializeField]
        private RectTransform viewportRectTransform;

        [SerializeField]
        [Range(0, 1)]
        private float sizeFactor;

        private float contentWidth;
        private float halfOfViewport;

        private void Start()
        {
            contentWidth = contentRectTransform.rect.width;
            halfOfViewport = viewportRectTransform.rect.width / 2;
        }

        private void Update()
        {
            RecalculateSizeOfCells();
        }

        private void RecalculateSizeOfCells()
        {
            var scalingZone = contentWidth * sizeFactor;
            
            foreach (var cell in cells)
            {
                // Example: with a scalingZone of 400, a cell 100 units from the centre gets scale
                // 0.75, and at 400 units or farther it reaches 0.
                var scale = 1 - Mathf.Clamp01(Mathf.Abs(((-contentRectTransform.anchoredPosition.x) - cell.CellRectTransform.anchoredPosition.x + halfOfViewport) / scalingZone));
                cell.SizePanelRectTransform.localScale = new Vector3(scale, scale, scale);
            }
        }

        public void ScrollToCell(int cellIndex)
        {
            // Out-of-range indices, including -1, leave the scroll where it is.
            if (cellIndex < 0 || cellIndex >= cells.Length)
            {
                return;
            }

            var correctionFactor = 0.33f;
            var lerpValue = (cellIndex + 1) / (float)cells.Length;
            // Example: with 7 cells and index 3, lerpValue is 4/7 ≈ 0.571 and the offset is
            // Lerp(-0.33, 0.33, 0.571) ≈ 0.047. The position is then (3 - 0.047 + 0.571) / 7 ≈
            // 0.503.
            var newPosition = (cellIndex - Mathf.Lerp(-correctionFactor, correctionFactor, lerpValue) + Mathf.Lerp(0, 1, lerpValue)) / cells.Length;
            scrollRect.horizontalNormalizedPosition = newPosition;
        }
    }
}

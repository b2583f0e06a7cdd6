/*
 * Counts menu scene openings in ObscuredPrefs. Once the count reaches a serialized threshold, it
 * resets the count and shows a popup that invites the player to buy mystery boxes. When the popup
 * is up, it fills a horizontal scroll list with the Big box's prizes in random order and starts
 * two coroutines. One rescales every cell each frame by its distance from the viewport centre, and
 * the other auto-scrolls from the right end until the normalized position drops to 0.2. The
 * popup's button sends the player to the store's mystery box panel through Menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic;
using UnityTemplateProjects.LootboxMechanic.Data;
using Random = UnityEngine.Random;

namespace LootboxMechanic
{
    public class BoxPurchasePopupController : MonoBehaviour
    {
        [SerializeField] private Menu menu;
        [SerializeField] private GameObject boxPurchaseRequestPopup;
        /// <summary>
        /// The threshold is compared after the increment, so a value of 0 or 1 shows the popup on
        /// every opening.
        /// </summary>
        [SerializeField] private int sceneTransitionNumberToOpenBoxPurchasePopup;
        [Space]
        [SerializeField] private RectTransform viewportRectTransform;
        [SerializeField] private RectTransform contentRectTransform;
        /// <summary>
        /// The fraction of content width over which a cell shrinks from full size to zero as it
        /// moves away from the viewport centre.
        /// </summary>
        [Range(0,1), SerializeField] private float sizeFactor;
        [SerializeField] private InfiniteScrollCell cellPrefab;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private float scrollSpeed;
        [Space]
        
        [SerializeField] private List<InfiniteScrollCell> rewadCells = new List<InfiniteScrollCell>();

        private float contentWidth;
        private float halfOfViewport;
        private const string SCENE_OPEN_COUNT_PPK = "sceneOpenCount";
        
        private void Start()
        {
            CheckConditionToOpenBoxPurchasePopup();

            // Checked after the condition above, so this is also true when the popup was just
            // activated.
            if (boxPurchaseRequestPopup.activeInHierarchy)
            {
                // This width is read before any cells exist; UpdateCellSizes refreshes it every
                // frame once the size fitter has grown the content.
                contentWidth = contentRectTransform.rect.width;
                halfOfViewport = viewportRectTransform.rect.width / 2;
                FillScrollList();
                StartCoroutine(UpdateCellSizes());
                StartCoroutine(ScrollPrizes());
            }
        }

        private void CheckConditionToOpenBoxPurchasePopup()
        {
            // Increment first, compare second: with a threshold of 3 the popup shows on the third
            // opening and the count returns to 0.
            ObscuredPrefs.SetInt(SCENE_OPEN_COUNT_PPK, ObscuredPrefs.GetInt(SCENE_OPEN_COUNT_PPK) + 1);
            
            if (ObscuredPrefs.GetInt(SCENE_OPEN_COUNT_PPK) >= sceneTransitionNumberToOpenBoxPurchasePopup)
            {
                ObscuredPrefs.SetInt(SCENE_OPEN_COUNT_PPK, 0);
                BoxPurchaseRequestPopupToggle(true);
            }
        }

        private void FillScrollList()
        {
            // Ordering by Random.value shuffles the prizes, so each popup shows them in a fresh
            // order.
            var prizes = menu.GetPrizes(BoxType.Big).ToList().OrderBy(x => Random.value).ToList();
            foreach (var prize in prizes)
            {
                var go = Instantiate(cellPrefab, contentRectTransform);
                go.transform.localScale = new Vector3(1, 1, 1);
                rewadCells.Add(go);
                go.FillCell(prize);
            }

            // The fitter is added after the cells so the content width follows the cells'
            // preferred width.
            contentRectTransform.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        private IEnumerator UpdateCellSizes()
        {
            // This loop never exits, so the resizing lasts as long as the component is enabled.
            while (true)
            {
                contentWidth = contentRectTransform.rect.width;
                RecalculateSizeOfCells();
                yield return null;
            }
        }

        private void RecalculateSizeOfCells()
        {
            var scalingZone = this.contentWidth * sizeFactor;
            
            foreach (var cell in rewadCells)
            {
                // The numerator is the cell's horizontal offset from the viewport centre. Example:
                // a content width of 2000 with sizeFactor 0.25 gives a zone of 500, so a cell 250
                // from the centre gets scale 0.5, and one 500 or more away gets 0.
                var size = 1 - Mathf.Clamp01(Mathf.Abs(
                    (-contentRectTransform.anchoredPosition.x - cell.CellRectTransform.anchoredPosition.x + halfOfViewport) / 
                    scalingZone));
                cell.SizePanelRectTransform.localScale = new Vector3(size, size, size);
            }
        }

        private IEnumerator ScrollPrizes()
        {
            // Starts at the right end (1) and lowers the position by scrollSpeed normalized units
            // per second, ending the coroutine once it reaches 0.2.
            scrollRect.horizontalNormalizedPosition = 1;
            while (true)
            {
                yield return null;
                if (scrollRect.horizontalNormalizedPosition > 0.2f) 
                    scrollRect.horizontalNormalizedPosition -= Time.deltaTime * scrollSpeed;
                else
                    break;
            }
        }

        /// <summary>
        /// Switches the menu to the store, opens the mystery box panel and closes this popup.
        /// </summary>
        public void OpenMiteryBoxesList()
        {
            menu.GoIAP();
            menu.BuyMisteryBoxPanelToggle(true);
            BoxPurchaseRequestPopupToggle(false);
        }

        public void BoxPurchaseRequestPopupToggle(bool toggle)
        {
            boxPurchaseRequestPopup.SetActive(toggle);
            // Keeps menu.purchase_request_mod in step with whether the popup is shown.
            menu.purchase_request_mod = toggle;
        }
    }
}

/*
 * Shows a popup listing discounted cars once the menu scene has been opened at least timeToOpen
 * times while discounts are active. The opening count is kept in ObscuredPrefs under its own key
 * and is reset only by ClosePopup, which OpenCarMarket also calls.
 */
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CarSalePopupController : MonoBehaviour
    {
        [SerializeField] private GameObject salesPopup;
        [SerializeField] private Text salesText;
        [SerializeField] private CarSaleSystem saleSystem;
        [SerializeField] private Menu menu;
        [SerializeField] private int timeToOpen = 3;

        private const string SCENE_OPEN_COUNT_PPK = "sceneOpenCount_1";

        private void Start()
        {
            if (ConditionToOpenSalesPopup()) OpenPopup();
        }

        private bool ConditionToOpenSalesPopup()
        {
            ObscuredPrefs.SetInt(SCENE_OPEN_COUNT_PPK, ObscuredPrefs.GetInt(SCENE_OPEN_COUNT_PPK) +1);
            // The count rises on every opening even without discounts and is not reset here, so
            // after the threshold the popup appears on every opening that has active discounts,
            // until it is closed.
            return ObscuredPrefs.GetInt(SCENE_OPEN_COUNT_PPK) >= timeToOpen && saleSystem.DiscountsAreActive;
        }

        private void OpenPopup()
        {
            var sb = new StringBuilder();
            var carSalesLen = saleSystem.CurrentSalesCars.Length;
            for (int i = 0; i < carSalesLen; ++i)
            {
                var carId = saleSystem.CurrentSalesCars[i];
                // Sale entries are indexes into menu.cars, and the names are joined with ", " and
                // no trailing separator.
                sb.Append(menu.cars[carId]);
                if (i + 1 < carSalesLen) sb.Append(", ");
            }
            salesText.text = sb.ToString();
            salesPopup.SetActive(true);
        }

        public void OpenCarMarket()
        {
            ClosePopup();
            // Opens the car market on the first discounted car, so CurrentSalesCars needs at least
            // one entry.
            menu.GoNewCars(saleSystem.CurrentSalesCars[0]);
        }

        public void ClosePopup()
        {
            ObscuredPrefs.SetInt(SCENE_OPEN_COUNT_PPK, 0);
            salesPopup.SetActive(false);
        }
    }
}

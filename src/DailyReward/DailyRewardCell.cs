/*
 * Displays one day of the daily reward strip: a day label, a cover while the day is locked, coin
 * and fuel amounts with optional doubled values, and an optional special prize icon. Awake caches
 * the icon's designed size and the cell's RectTransform. Initilize and the scroll scaling rely on
 * these values, so they must not run before Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace DailyReward
{
    public class DailyRewardCell : MonoBehaviour
    {
        [SerializeField]
        private Text dayText;
        [SerializeField]
        private GameObject cover;

        [SerializeField]
        private GameObject coinsPrizeGO;
        [SerializeField]
        private Text coinsCountText;
        [SerializeField]
        private Text coinsX2CountText;
        
        [SerializeField]
        private GameObject fuelPrizeGO;
        [SerializeField]
        private Text fuelCountText;
        [SerializeField]
        private Text fuelX2CountText;
        
        [SerializeField]
        private GameObject specialPrizeGO;
        [SerializeField]
        private Text specialPrizeText;
        [SerializeField]
        private Image specialPrizeImage;
        [SerializeField]
        private RectTransform sizePanelRectTransform;

        public RectTransform SizePanelRectTransform => sizePanelRectTransform;
        
        
        /// <summary>
        /// Icon size taken from the layout in Awake. It is restored for every non-Engine prize, so
        /// an earlier Engine layout does not persist.
        /// </summary>
        private Vector2 defaultSizeDelta;

        public RectTransform CellRectTransform => cellRectTransform;
        
        private RectTransform cellRectTransform;
        
        private void Awake()
        {
            defaultSizeDelta = specialPrizeImage.rectTransform.sizeDelta;

            cellRectTransform = GetComponent<RectTransform>();
        }


        /// <summary>
        /// Example: day 3, open, showX2 true and 50 coins gives "DAY 3", no cover, "50 C" and "100
        /// C &lt;i&gt;x2&lt;/i&gt;".
        /// </summary>
        public void Initilize(int day, DayReward reward, bool isOpen, bool showX2)
        {
            dayText.text = "DAY " + day;
            cover.SetActive(!isOpen);
            FillStandartPrizes(reward.CoinsCount, reward.FuelCount, showX2);
            FillSpecialPrize(reward.SpecialPrize);
        }

        private void FillStandartPrizes(int coinsCount, int fuelCount, bool showX2)
        {
            coinsPrizeGO.SetActive(coinsCount > 0);
            // activeInHierarchy is also false when a parent is inactive, so in that case the text
            // is left unfilled even for a positive count.
            if (coinsPrizeGO.activeInHierarchy)
            {
                coinsCountText.text = coinsCount + " C";
                // An empty string hides the doubled line without deactivating its object.
                coinsX2CountText.text = showX2 ? (coinsCount*2) + " C <i>x2</i>" : "";
            }
            fuelPrizeGO.SetActive(fuelCount > 0);
            if (fuelPrizeGO.activeInHierarchy)
            {
                fuelCountText.text = fuelCount.ToString();
                fuelX2CountText.text = showX2 ? (fuelCount * 2) + " <i>x2</i>": "";
            }
        }

        public void FillSpecialPrize(Prize prize)
        {
            // A prize without a sprite is treated the same as no prize, and the whole special slot
            // is hidden.
            if(prize == null || prize.PrizeSprite == null)
            {
                specialPrizeGO.SetActive(false);
                return;
            }
            specialPrizeGO.SetActive(true);
            
            var prizeImageRTransform = specialPrizeImage.rectTransform;
            // Only Engine prizes carry their own icon offset and size. All others are centred at
            // zero with the size cached in Awake.
            if (prize.Type == PrizeType.Engine)
            {
                prizeImageRTransform.anchoredPosition = prize.IconPostion;
                prizeImageRTransform.sizeDelta = prize.IconSizeDelta;
            }
            else
            {
                prizeImageRTransform.anchoredPosition = new Vector2(0, 0);
                prizeImageRTransform.sizeDelta = defaultSizeDelta;
            }
            
            specialPrizeText.text = prize.PrizeName;
            specialPrizeImage.sprite = prize.PrizeSprite;
        }
    }
}

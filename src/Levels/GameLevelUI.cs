/*
 * Drives the in-race HUD and the end-of-level popups for a level run by GameLevelContorller. On
 * Start the whole object is destroyed unless a controller exists and reports a level in progress.
 * InitializeUI writes the starting labels and launches a countdown coroutine, which then refreshes
 * time and score from the controller every frame. ShowWinPopup credits the coin reward to the
 * stored bank and shows the prize, ShowLosePopup opens the lose view, and the two button handlers
 * hand control back to the controller to leave or replay.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace Levels
{
    public class GameLevelUI : MonoBehaviour
    {

        [SerializeField]
        private GameObject levelUI;
        [SerializeField]
        private GameLevelContorller levelContorller;
        [SerializeField]
        private Text pointsText;
        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Text timeText;
        [SerializeField]
        private GameObject winPopup;

        [SerializeField]
        private Text coinsRewardText;
        [SerializeField]
        private GameObject specialPrize;
        [SerializeField]
        private Image specialPrizeImage;
        [SerializeField]
        private Text specialPrizeText;
        [SerializeField]
        private GameObject losePopup;
        [SerializeField]
        private GameObject restartLevelButton;
        [SerializeField]
        private GameObject tutorialPopup;
        [SerializeField]
        private Text titleText;

        /// <summary>
        /// Reads activeInHierarchy but writes with SetActive, so it can read false right after
        /// being set true if a parent of the popup is inactive.
        /// </summary>
        public bool TutorialPopupActive
        {
            get
            {
                return tutorialPopup.activeInHierarchy;
            }
            set
            {
                tutorialPopup.SetActive(value);
            }
        }

        private void Start()
        {
            if (levelContorller == null || !levelContorller.LevelIsOnNow)
            {
                DisableElementsAndDestroy();
            }
        }

        /// <summary>
        /// Null references are skipped, so a partly wired scene still reaches the Destroy call.
        /// </summary>
        public void DisableElementsAndDestroy()
        {
            if (restartLevelButton != null)
            {
                restartLevelButton.SetActive(false);
            }
            if (levelUI != null)
            {
                levelUI.SetActive(false);
            }
            Destroy(gameObject);
        }


        /// <summary>
        /// Does nothing when the controller has no current level. Level numbers are shown 1-based,
        /// so index 0 appears as LEVEL 1.
        /// </summary>
        public void InitializeUI()
        {
            if (levelContorller.CurrentLevel != null)
            {
                pointsText.text = $"0/{levelContorller.CurrentLevel.PointsToWin}";
                levelText.text = $"LEVEL {levelContorller.CurentLevelIndex + 1}";
                StartCoroutine(UpdateUI());
            }
        }

        /// <summary>
        /// Shows 3, 2, 1 in the time label one second apart while ShowTitle runs the same countdown
        /// in the title. After that it rewrites time and score every frame for as long as the
        /// coroutine lives, with the score inside a size 26 rich-text tag.
        /// </summary>
        private IEnumerator UpdateUI()
        {
            StartCoroutine(ShowTitle());
            for (int i = 0; i < 3; i++)
            {
                string time = (3 - i).ToString();
                timeText.text = time;
                yield return new WaitForSeconds(1f);
            }
            while (true)
            {
                timeText.text = $"{levelContorller.SecondsToEndLevel} S";
                pointsText.text = $"<size=26>{levelContorller.Score}</size>/{levelContorller.CurrentLevel.PointsToWin}";
                yield return null;
            }
        }
        /// <summary>
        /// Takes five seconds in total: three one-second digits, then GO for two seconds, then an
        /// empty title.
        /// </summary>
        private IEnumerator ShowTitle()
        {
            for (int i = 0; i < 3; i++)
            {
                string time = (3 - i).ToString();
                titleText.text = time;
                yield return new WaitForSeconds(1f);
            }
            titleText.text = "GO";
            yield return new WaitForSeconds(2f);
            titleText.text = "";
        }

        public void ShowWinPopup(int coins, Prize prize)
        {
            winPopup.SetActive(true);
            coinsRewardText.text = $"{coins} C";
            // Adds the reward to the saved bank on every call, so calling this twice for one win
            // credits the coins twice; the run's score and reward are stored under their own keys.
            ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + coins);
            ObscuredPrefs.SetInt("TotalDriftScore", levelContorller.Score);
            ObscuredPrefs.SetInt("TotalReward", coins);

            if (prize != null && prize.PrizeSprite != null)
            {
                var imageRectTransform = specialPrizeImage.rectTransform;
                // Engine prizes carry their own icon position and size; other types only recentre
                // the image and keep whatever size it already has.
                if (prize.Type == PrizeType.Engine)
                {
                    imageRectTransform.anchoredPosition = prize.IconPostion;
                    imageRectTransform.sizeDelta = prize.IconSizeDelta;
                }
                else
                {
                    imageRectTransform.anchoredPosition = new Vector2(0, 0);
                }
                specialPrizeText.text = prize.PrizeName;
                specialPrizeImage.sprite = prize.PrizeSprite;
            }
            else
            {
                specialPrize.SetActive(false);
            }
        }
        public void ShowLosePopup()
        {
            // Needs a Gameplay_UI in the scene, because FindObjectOfType returns null otherwise
            // and this call then throws.
            FindObjectOfType<Gameplay_UI>().ShowEnginePopup();
            losePopup.SetActive(true);
        }
        public void OkBtnClickHandler()
        {
            levelContorller.GoToMenu();
        }
        public void RestartLevelBtnClickHandler()
        {
            levelContorller.RetartLevel();
        }
    }
}

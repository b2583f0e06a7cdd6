/*
 * Runs the level-select carousel in the menu. Start caches layout widths, clears the
 * level-in-progress flag and reads the last unlocked index, then sets up cell covers, check marks
 * and click handlers and selects that level. Selecting a level fills the info panel and starts a
 * smooth scroll toward its cell, while Update rescales every cell each frame by its distance from
 * the viewport centre. After a race, GiveSpecialPrizeAndChangeLevelIfPlayerWon awards the prize
 * and may unlock the next level; PlayLevelButtonClickHandler records the chosen level and loads
 * the race scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

using UnityTemplateProjects.LootboxMechanic.Data;

namespace Levels
{
    public class MenuLevelController : MonoBehaviour
    {
        [SerializeField]
        private LevelsSO levelsSo;
        [SerializeField]
        private Menu menu;
        [SerializeField]
        private LevelCell[] levelViews;
        [SerializeField]
        private LevelCell levelCellPrefab;
        [SerializeField]
        private GameObject levelsPanel;
        [SerializeField]
        private RectTransform parentOfLevelsTransform;
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text rewardText;
        [SerializeField]
        private Text timeText;
        [SerializeField]
        private Text pointsText;
        [SerializeField]
        private Button startButton;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform contentRectTransform;
        [SerializeField]
        private RectTransform viewportRectTransform;
        /// <summary>
        /// Fraction of the content width over which a cell's scale falls from 1 at the viewport
        /// centre to 0.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float sizeFactor;
        [SerializeField]
        private GameObject specialPrize;
        [SerializeField]
        private Image specialPrizeImage;
        [SerializeField]
        private Text specialPrizeText;
        [SerializeField]
        private float smothScrollSpeed;
        [SerializeField]
        private float cutoffScrollValue;

        /// <summary>
        /// Cached copy of LastOpenLevelIndex, the highest unlocked level; FillLevelViews and
        /// ApplySelectedLevel both read it.
        /// </summary>
        private int lastLevel;
        private float contentWidth;
        private float halfOfViewport;
        private int currentSelectedLevel;

        private void Start()
        {
            contentWidth = contentRectTransform.rect.width;
            halfOfViewport = viewportRectTransform.rect.width / 2;
            levelsSo.LevelIsOnNow = false;
            // LoadLastLevel has to run before FillLevelViews and the selection, since both read
            // lastLevel.
            LoadLastLevel();
            FillLevelViews();
            ChangeSelectedLevelToLastLevel();
        }

        /// <summary>
        /// Clears the win flag first, so the prize is granted once per win. The next level unlocks
        /// only when the played level was the newest unlocked one and another level exists. With 5
        /// levels and last open 2, winning level 2 opens 3, winning level 1 changes nothing, and
        /// with last open 4 nothing opens because 4 + 1 is not below 5.
        /// </summary>
        public void GiveSpecialPrizeAndChangeLevelIfPlayerWon()
        {
            if (levelsSo.PlayerWonCurrentLevel)
            {
                levelsSo.PlayerWonCurrentLevel = false;
                var playedLevel = levelsSo.Levels[levelsSo.CurrentPlayableLevelIndex];
                if (playedLevel.Prize != null)
                {
                    menu.Win_Prize(playedLevel.Prize);
                }
                if (levelsSo.CurrentPlayableLevelIndex == levelsSo.LastOpenLevelIndex &&
                    levelsSo.LastOpenLevelIndex + 1 < levelsSo.Levels.Length)
                {
                    levelsSo.LastOpenLevelIndex++;
                    LoadLastLevel();
                    FillLevelViews();
                    ChangeSelectedLevelToLastLevel();
                }
            }
        }

        private void LoadLastLevel()
        {
            lastLevel = levelsSo.LastOpenLevelIndex;
            currentSelectedLevel = lastLevel;
        }

        private void ChangeSelectedLevelToLastLevel()
        {
            ChangeSelectedLevelTo(lastLevel);
        }

        /// <summary>
        /// Cells past lastLevel get a cover and earlier ones a check mark; once the final level is
        /// open, every cell shows a check mark. Old listeners are removed so repeated calls do not
        /// stack handlers, and i is copied into levelNumber because every lambda would otherwise
        /// share the one loop variable.
        /// </summary>
        private void FillLevelViews()
        {
            for (int i = 0; i < levelsSo.Levels.Length; i++)
            {
                levelViews[i].Cover.SetActive(i > lastLevel);
                levelViews[i].CheckMark.SetActive(i < lastLevel || lastLevel + 1 == levelsSo.Levels.Length);
                levelViews[i].LevelButton.onClick.RemoveAllListeners();
                var levelNumber = i;
                levelViews[i].LevelButton.onClick.AddListener(() =>
                {
                    ChangeSelectedLevelTo(levelNumber);
                });
            }
        }

        private void Update()
        {
            RecalculateSizeOfCells();
        }

        private void RecalculateSizeOfCells()
        {
            // With a content width of 2000 and a sizeFactor of 0.25 this is 500: a cell 250 units
            // from the viewport centre scales to 0.5, and one 500 or more away scales to 0.
            float normalizedSize = contentWidth * sizeFactor;
            foreach (var item in levelViews)
            {
                float realDistance = -contentRectTransform.anchoredPosition.x - item.CellRectTransform.anchoredPosition.x + halfOfViewport;
                var factor = 1f - Mathf.Clamp01(Mathf.Abs(realDistance / normalizedSize));
                item.SizePanelRectTransform.localScale = new Vector3(factor, factor, factor);
            }
        }

        private void ChangeSelectedLevelTo(int level)
        {
            currentSelectedLevel = level;
            ApplySelectedLevel();
            ScrollToCell(currentSelectedLevel);
        }

        /// <summary>
        /// The start button is enabled only for unlocked levels. The prize panel follows the same
        /// Engine and other-type layout rule used by the level's win popup.
        /// </summary>
        private void ApplySelectedLevel()
        {
            var selectedLevel = levelsSo.Levels[currentSelectedLevel];
            titleText.text = $"level {currentSelectedLevel + 1}/{levelsSo.Levels.Length}";
            rewardText.text = selectedLevel.CoinsReward.ToString() + " C";
            timeText.text = $"{selectedLevel.TimeInSeconds} SEC.";
            pointsText.text = $"{selectedLevel.PointsToWin} POINTS.";
            startButton.interactable = currentSelectedLevel <= lastLevel;
            var prize = selectedLevel.Prize;
            if (prize != null && prize.PrizeSprite != null)
            {
                specialPrize.SetActive(true);
                var imageRectTransform = specialPrizeImage.rectTransform;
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

        /// <summary>
        /// Opening the panel reselects the last unlocked level; closing it also hides the menu
        /// car's shadow.
        /// </summary>
        public void LevelsPanelToggle(bool toggle)
        {
            levelsPanel.SetActive(toggle);
            FindObjectOfType<Menu>().levels_mode = toggle;
            if (!toggle)
            {
                FindObjectOfType<Menu>().car.shadow.SetActive(false);
            }
            if (toggle)
            {
                ChangeSelectedLevelToLastLevel();
            }
        }

        public void ScrollToCell(int cellIndex)
        {
            if (cellIndex < 0 || cellIndex >= levelViews.Length)
            {
                return;
            }
            // Stops any running scroll, and any other coroutine on this component, so only one
            // scroll target is pursued at a time.
            StopAllCoroutines();
            StartCoroutine(SmoothScrolling(cellIndex));
        }

        private IEnumerator SmoothScrolling(int cellIndex)
        {
            while (true)
            {
                float additionalFactor = 0.33f;
                var value = (cellIndex + 1f) / levelViews.Length;
                // For 5 cells and index 2: value is 0.6, the first Lerp gives 0.066 and the second
                // 0.6, so the target is (2 - 0.066 + 0.6) / 5 = 0.5068.
                var targetPosition = (cellIndex - Mathf.Lerp(-additionalFactor, additionalFactor, value) + Mathf.Lerp(0f, 1f, value)) / (levelViews.Length);
                // Covers the fraction deltaTime * smothScrollSpeed of the remaining gap each
                // frame; Lerp clamps that fraction at 1.
                scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, targetPosition, Time.deltaTime * smothScrollSpeed);
                if (Mathf.Abs(targetPosition - scrollRect.horizontalNormalizedPosition) < cutoffScrollValue)
                {
                    scrollRect.horizontalNormalizedPosition = targetPosition;
                    yield break;
                }

                yield return null;
            }
        }

        public void PlayLevelButtonClickHandler()
        {
            // Repeats the button's interactable rule in case the handler is called directly. Level
            // mode is set only once the fuel check lets the race start.
            if (currentSelectedLevel <= lastLevel && menu.fuel_system.CanStartRace())
            {
                // The chosen index is saved before the race scene loads, and LevelMode is stored
                // as 1 in prefs.
                levelsSo.CurrentPlayableLevelIndex = currentSelectedLevel;
                levelsSo.LevelIsOnNow = true;
                ObscuredPrefs.SetInt("LevelMode", 1);
                Application.LoadLevelAsync("open_city");
            }
        }

        public void Next()
        {
            if (currentSelectedLevel < levelsSo.Levels.Length - 1)
            {
                // The pre-increment updates the field before it is passed on. Locked levels can be
                // reached this way, but ApplySelectedLevel keeps the start button disabled for
                // them.
                ChangeSelectedLevelTo(++currentSelectedLevel);
            }
        }
        public void Prev()
        {
            if (currentSelectedLevel > 0)
            {
                ChangeSelectedLevelTo(--currentSelectedLevel);
            }
        }
    }
}

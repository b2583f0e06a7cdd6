/*
 * Plays a loot box session. For each of the box's attempts it shows the box animation, draws and
 * removes a random prize, and runs the infinite scroll to land on it. It then flashes and shows
 * the prize panel; on confirmation it awards the prize through Menu and starts the next attempt.
 * SetBox must be called first, since it resets the attempt counter and hides every panel. When the
 * attempts run out, the controller deactivates itself and invokes the listeners added through
 * OnAllAttemptsEndedAddListner.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects.LootboxMechanic.Data;

namespace UnityTemplateProjects.LootboxMechanic
{

    public class MisteryBoxController : MonoBehaviour
    {
        [SerializeField]
        private InfiniteScrollToMisteryBox infiniteScrollToMisteryBox;
        [SerializeField]
        private Animator boxAnimator;
        [SerializeField]
        private Animator flashAnimator;
        /// <summary>
        /// Milliseconds to wait after triggering the flash before the prize panel replaces the
        /// scroll.
        /// </summary>
        [SerializeField]
        private int flashTimeInMs;
        [SerializeField]
        private GameObject scrollPanel;
        [SerializeField]
        private GameObject showingPrizePanel;
        [SerializeField]
        private GameObject boxPanel;     
        [SerializeField]
        private Text caseSizeText;
        [SerializeField]
        private Image prizeImage;
        [SerializeField]
        private Text prizeNameTextInShowPrizePanel;

        private Box currentBox;
        private Prize currentWonPrize;

        /// <summary>
        /// Number of attempts started for the current box, compared with NumberOfAttempts. Only
        /// SetBox resets it.
        /// </summary>
        private int attemptsMade;

        /// <summary>
        /// The panel last opened through ChangeCurrentActivePanelTo, so the next switch can close
        /// it.
        /// </summary>
        private GameObject currentActivePanel;

        private Action onAllAttemptsEnded;

        private RectTransform prizeImageRectTransform;
        private Vector2 defaultPrizeImageSizeDelta;

        private const string SHOW_TRIGGER = "Show";
        private const string FLASH_TRIGGER = "Flash";

        /// <summary>
        /// Scale applied only to Engine prize icons in the prize panel; other prizes go back to
        /// scale 1.
        /// </summary>
        private const float hardcodeScale = 4.3f;


        #region Unity Methods

        private void Awake()
        {
            prizeImageRectTransform = prizeImage.rectTransform;
            defaultPrizeImageSizeDelta = prizeImageRectTransform.sizeDelta;
        }

        #endregion
        
        /// <summary>
        /// Установить текущий бокс призов и обновить визуал контроллера
        /// </summary>
        /// <param name="newBox">Новая коробка с призами</param>
        public void SetBox(Box newBox)
        {
            currentBox = newBox;
            attemptsMade = 0;
            
            Initialize();
        }

        /// <summary>
        /// Действие, которое будет совершено после выполнения всех попыток
        /// </summary>
        /// <param name="action">что будет выполнено</param>
        public void OnAllAttemptsEndedAddListner(Action action)
        {
            // Delegates combine, so adding the same action twice makes it run twice.
            onAllAttemptsEnded += action;
        }

        public void OnAllAttemptsEndedRemoveListner(Action action)
        {
            if (onAllAttemptsEnded != null)
            {
                onAllAttemptsEnded -= action;
            }
        }
        
        /// <summary>
        /// Инициализирует элементы контроллера
        /// Вызывается при смене коробки
        /// </summary>
        private void Initialize()
        {
            // The enum name of the box type is inserted as text inside italic and size rich-text
            // tags.
            caseSizeText.text = $"Unlock <i><size=35>\"{currentBox.BoxType} case\"</size></i>";

            DisableAllPanels();
        }
        
        /// <summary>
        /// Запустить новую попытку.
        /// </summary>
        public async void StartNewAttempt()
        {         
            // This check comes before anything is shown. With NumberOfAttempts 3, the fourth call
            // ends the session instead of playing.
            if (attemptsMade >= currentBox.NumberOfAttempts)
            {
                OnAllAttemptsPlayedOut();
                return;
            }
            
            if (!gameObject.activeInHierarchy)
            {
                // Reactivation is needed because OnAllAttemptsPlayedOut deactivates this object
                // when a session ends.
                gameObject.SetActive(true);
            }

            // The attempt is counted at its start, so it counts even if the prize is never
            // confirmed.
            attemptsMade++;

            boxPanel.SetActive(true);
            boxAnimator.SetTrigger(SHOW_TRIGGER);
            
            //Дожидаемся окончания анимации появления ящика, прежде чем начать бесконечную прокрутку
            while (boxAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                // Polls once per yield until layer 0's current state reports a normalizedTime of 1
                // or more. The method is async void, so the caller resumes before the scroll
                // begins.
                await Task.Yield();
            }
            
            ChangeCurrentActivePanelTo(scrollPanel);

            currentWonPrize = currentBox.GetRandomPrize();
            // Removing the drawn prize changes the Box's shared list. The prize cannot be drawn
            // again in this box, and the scroll's random fillers come from the remaining prizes.
            currentBox.Prizes.Remove(currentWonPrize);

            infiniteScrollToMisteryBox.StartScroll(currentBox, currentWonPrize, OnScrollComplete);
        }
    
        /// <summary>
        /// Забрать выигранный приз
        /// </summary>
        public void ApplyPrizeAndContinue()
        {
            if (currentWonPrize == null)
            {
                // Reached when this is called before any attempt has drawn a prize.
                throw new ArgumentNullException(nameof(currentWonPrize), "currentWonPrize is null!");
            }
            
            DisableAllPanels();
            
            // Menu is looked up in the scene on each call. The prize is awarded before the next
            // attempt starts, and that attempt may end the session instead.
            FindObjectOfType<Menu>().Win_Prize(currentWonPrize);
            StartNewAttempt();
            
        }
        
        /// <summary>
        /// Метод, который вызовется, когда закончится бесконечная прокрутка и приз окончательно выдадут
        /// </summary>
        private async void OnScrollComplete()
        {
            flashAnimator.SetTrigger(FLASH_TRIGGER);

            // Task.Delay counts real milliseconds, independent of Unity's time scale.
            await Task.Delay(flashTimeInMs);

            ChangeCurrentActivePanelTo(showingPrizePanel);

            prizeNameTextInShowPrizePanel.text = currentWonPrize.PrizeName;
            prizeImage.sprite = currentWonPrize.PrizeSprite;
            
            // Engine prizes get their own offset, their own size and the fixed scale. Every other
            // type returns to the layout cached in Awake, so an earlier Engine icon does not carry
            // over.
            if (currentWonPrize.Type == PrizeType.Engine)
            {
                prizeImageRectTransform.anchoredPosition = currentWonPrize.IconPostion;
                prizeImageRectTransform.sizeDelta = currentWonPrize.IconSizeDelta;
                prizeImageRectTransform.localScale = new Vector3(hardcodeScale, hardcodeScale, hardcodeScale);
            }
            else
            {
                prizeImageRectTransform.anchoredPosition = new Vector2(0, 0);
                prizeImageRectTransform.sizeDelta = defaultPrizeImageSizeDelta;
                prizeImageRectTransform.localScale = new Vector3(1, 1, 1);
            }
        }

        private void OnAllAttemptsPlayedOut()
        {
            gameObject.SetActive(false);
            // Deactivation happens before the callbacks, so listeners see the controller already
            // hidden.
            onAllAttemptsEnded?.Invoke();
        }
    
        private void ChangeCurrentActivePanelTo(GameObject activatedPanel)
        {
            // The old panel is hidden only if it differs from the new one and is still active. The
            // new panel is always activated.
            if (currentActivePanel != null && 
                currentActivePanel != activatedPanel && 
                currentActivePanel.activeInHierarchy)
            {
                currentActivePanel.SetActive(false);
            }

            currentActivePanel = activatedPanel;
            currentActivePanel.SetActive(true);
        }
    
        private void DisableAllPanels()
        {
            scrollPanel.SetActive(false);
            showingPrizePanel.SetActive(false);
            // currentActivePanel still points at the old panel afterwards.
            // ChangeCurrentActivePanelTo then finds it inactive and skips hiding it.
            boxPanel.SetActive(false);
        }
    }
}

/*
 * Runs the daily reward panel: it decides whether to show the panel, moves the persisted day and
 * state forward through DailyRewardStateKeeper, pays out a day's coins, fuel and special prize,
 * and sets the buttons and countdown to match. Nothing happens unless the "dailyRewardUnlocked"
 * pref is true. Initialize is the central refresh: it advances day and state first, then sets
 * buttons and scroll, then fills the cells and the day caption. It is re-entered from the payouts,
 * the countdown and the panel toggle. A day goes from NotRecived to Received after the plain
 * payout, then to ReceivedX2 after the second payout, which starts the countdown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

namespace DailyReward
{
    public class DailyRewardController : MonoBehaviour
    {
        [SerializeField] private Menu menu;
        [SerializeField] private GameObject dailyRewardPanel;

        [SerializeField] private DailyRewardCell[] cells;
        /// <summary>
        /// Indexed by zero-based day, both by CurrentDay and by cell position, so it needs at least
        /// as many entries as there are cells.
        /// </summary>
        [SerializeField] public DayReward[] rewards;

        [SerializeField] private ScrollCellsController scrollCellsController;

        [SerializeField] private Text dayText;

        [SerializeField] private GameObject buttonGetReward;
        [SerializeField] private GameObject buttonGetRewardX2;

        [SerializeField] private Text timerText;

        [SerializeField] private GameObject rewardSkippedPopup;

        private bool DailyRewardUnlocked => ObscuredPrefs.GetBool("dailyRewardUnlocked", false);
        /// <summary>
        /// Set by the countdown when it reaches zero, so that the next CheckAndChangeStateAndDay
        /// advances one day even at exactly 1,440 minutes, where RewardTimeHasCome is still false.
        /// </summary>
        private bool changeDay = false;

        private void Start()
        {
            if (!DailyRewardUnlocked)
            {
                return;
            }
            ShowDailyRewardPanel();
            
            if (dailyRewardPanel.activeInHierarchy)
            {
                Initialize();
            }
        }

        public void Initialize()
        {
            StopAllCoroutines();
            CheckAndChangeStateAndDay();
            ApplyState();
            InitializeCells();
            InitializeUI();
        }


        private void ShowDailyRewardPanel()
        {
            if(!ObscuredPrefs.GetBool("dailyRewardUnlocked", false))
            {
                DailyRewardPanelToggle(false);
                return;
            }
            // если пора следующую награду или награда не была взята, показываем панель
            bool rewardSkipped = RewardWasTaken() && DailyRewardStateKeeper.RewardTimeHasSkipped();
            // Example: a taken reward with a time mark 3,000 minutes old is over 1,440, so the
            // panel opens, and over 2,880, so the skipped popup shows too. An untaken reward opens
            // the panel regardless of time.
            DailyRewardPanelToggle(DailyRewardStateKeeper.RewardTimeHasCome() || !RewardWasTaken());
            if (rewardSkipped)
                rewardSkippedPopup.SetActive(true);
        }

        /// <summary>
        /// проверяет состояние награды и при необходимости переключает день
        /// </summary>
        private void CheckAndChangeStateAndDay()
        {
            // The day is read once. Both advancing branches write currentDay + 1, so one call
            // moves at most one day.
            int currentDay = DailyRewardStateKeeper.CurrentDay;
            //если последняя награда выдана, завершаем
            if (currentDay + 1 >= rewards.Length && RewardWasTaken())
            {
                // Example: with 7 rewards, day 6 with its reward taken becomes End, and the day is
                // pinned to 6.
                DailyRewardStateKeeper.State = DailyRewardState.End;
                DailyRewardStateKeeper.CurrentDay = rewards.Length - 1;
                return;
            }
            
            //если таймер закончился, переходим к следующему дню
            if (changeDay)
            {
                // ChangeDay resets the state to NotRecived, so the time-based check below sees the
                // reward as not taken and cannot also fire.
                DailyRewardStateKeeper.ChangeDay(currentDay + 1);
                changeDay = false;
            }

            //если пришло время и награда была получена то меняем состояние и день
            if (DailyRewardStateKeeper.RewardTimeHasCome() && RewardWasTaken() && currentDay < rewards.Length - 1 || currentDay == -1)
            {
                // && binds tighter than ||, so progress that has never started (stored day -1)
                // moves to day 0 regardless of time or state.
                DailyRewardStateKeeper.ChangeDay(currentDay + 1);
            }
        }

        private bool IsItLastDay()
        {
            return DailyRewardStateKeeper.CurrentDay >= rewards.Length - 1;
        }
        private bool RewardWasTaken()
        {
            // End counts as taken, so the final day is not offered again.
            return DailyRewardStateKeeper.State == DailyRewardState.Received || DailyRewardStateKeeper.State == DailyRewardState.ReceivedX2 || DailyRewardStateKeeper.State == DailyRewardState.End;
        }

        private void ScrollToCurrentDay()
        {
            scrollCellsController.ScrollToCell(DailyRewardStateKeeper.CurrentDay);
        }

        private void InitializeUI()
        {
            // Shows the one-based day: stored day 0 displays "DAY <i>1</i>".
            dayText.text = string.Format("DAY <i>{0}</i>", DailyRewardStateKeeper.CurrentDay + 1);
        }

        public void InitializeCells()
        {
            var currentDay = DailyRewardStateKeeper.CurrentDay;
            for (var i = 0; i < cells.Length; i++)
            {
                var cell = cells[i];
                var reward = rewards[i];

                // Days up to and including the current one are uncovered. The doubled amounts are
                // always shown.
                cell.Initilize(i + 1, reward, i <= currentDay, true);
            }
        }

        //Получить без х2
        public void GetReward()
        {
            var day = DailyRewardStateKeeper.CurrentDay;
            var reward = rewards[day];

            if (reward.CoinsCount != 0)
            {
                menu.AddCashToBank(reward.CoinsCount);
            }

            if (reward.SpecialPrize != null)
            {
                menu.Win_Prize(reward.SpecialPrize);
            }

            if (reward.FuelCount != 0)
            {
                FuelSystem.FuelCount += reward.FuelCount;
            }

            // The time mark is set at the plain payout, so the 1,440-minute wait for the next day
            // is counted from here and not from the doubled payout.
            DailyRewardStateKeeper.RememberCurrentTimeInTimeMark();
            DailyRewardStateKeeper.State = DailyRewardState.Received;
            // Only ApplyState runs here, not Initialize: the day and cells stay as they are, and
            // the X2 button replaces the plain one.
            ApplyState();
        }

        public void GetRewardX2()
        {
            RewardX2();
        }
        //Получить с х2
        public void RewardX2()
        {
            // Pays coins and fuel once more but not the special prize. With the plain payout, the
            // day's coins and fuel are credited twice in total.
            var day = DailyRewardStateKeeper.CurrentDay;
            var reward = rewards[day];

            if (reward.CoinsCount != 0)
            {
                menu.AddCashToBank(reward.CoinsCount);
            }

            if (reward.FuelCount != 0)
            {
                FuelSystem.FuelCount += reward.FuelCount;
            }

            DailyRewardStateKeeper.State = DailyRewardState.ReceivedX2;
            // Initialize runs in full here. With ReceivedX2 the day does not advance until the
            // time has passed, and ApplyState starts the countdown.
            Initialize();
        }

        public void TryContinueFromCurrentDay()
        {
            ContinueFromCurrentDay();

        }
        public void ContinueFromCurrentDay()
        {
            rewardSkippedPopup.SetActive(false);
            // Restarting the time mark keeps the current day and state. The next day then falls
            // due 1,440 minutes from now.
            DailyRewardStateKeeper.RememberCurrentTimeInTimeMark();
            Initialize();
        }

        [ContextMenu("ResetProgress")]
        public void ResetProgress()
        {
            rewardSkippedPopup.SetActive(false);
            DailyRewardStateKeeper.RememberCurrentTimeInTimeMark();
            // ChangeDay(0) sets the state to NotRecived, and with the fresh time mark Initialize
            // keeps day 0.
            DailyRewardStateKeeper.ChangeDay(0);
            Initialize();
        }

        private void ApplyState()
        {
            ScrollToCurrentDay();

            switch (DailyRewardStateKeeper.State)
            {
                case DailyRewardState.NotRecived:
                    buttonGetReward.SetActive(true);
                    buttonGetRewardX2.SetActive(false);
                    timerText.gameObject.SetActive(false);
                    break;

                case DailyRewardState.Received:
                    buttonGetReward.SetActive(false);
                    buttonGetRewardX2.SetActive(true);
                    timerText.gameObject.SetActive(false);
                    break;

                case DailyRewardState.ReceivedX2:
                    buttonGetReward.SetActive(false);
                    buttonGetRewardX2.SetActive(false);
                    timerText.gameObject.SetActive(true);
                    // Stopping first keeps a single countdown running when ApplyState is
                    // re-entered.
                    StopAllCoroutines();
                    StartCoroutine(Timer());
                    break;

                case DailyRewardState.End:
                    buttonGetReward.SetActive(false);
                    buttonGetRewardX2.SetActive(false);
                    timerText.gameObject.SetActive(false);
                    StopAllCoroutines();
                    break;

                default:
                    // A stored state value that matches no case throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IEnumerator Timer()
        {
            while (true)
            {
                // The value is read before the half-second wait, so the displayed time can lag by
                // up to that wait.
                var minutes = DailyRewardStateKeeper.MinutesToNextPrize();
                yield return new WaitForSeconds(0.5f);

                if (minutes <= 0)
                {
                    // Example: a mark set exactly 1,440 minutes ago gives 0. The flag is set, and
                    // Initialize advances the day and resets the state to NotRecived.
                    changeDay = true;
                    Initialize();
                    yield break;
                }

                // Example: 125 minutes gives hours 2 and minutes 5, shown as "2H 5M".
                var hours = minutes / 60;
                minutes -= hours * 60;
                timerText.text = string.Format("{0}H {1}M", hours, minutes);
            }
        }

        public void DailyRewardPanelToggle(bool toggle)
        {
            dailyRewardPanel.SetActive(toggle);
            // The menu flag mirrors the panel's visibility, and opening the panel also runs a full
            // Initialize.
            menu.daily_reward_mode = toggle;
            if(toggle)
                this.Initialize();
        }
    }
}

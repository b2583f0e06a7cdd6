/*
 * Inspector context-menu hook that jumps the stored progress to the chosen zero-based day with
 * state NotRecived, then refreshes the reward controller.
 */
using UnityEngine;

namespace DailyReward
{
    public class TestDailyReward : MonoBehaviour
    {
        public DailyRewardController controller;
        public ScrollCellsController scrollCellsController;

        public int day;

        [ContextMenu ("TestDay")]
        public void Test()
        {
            DailyRewardStateKeeper.ChangeDay(day);
            controller.Initialize();
        }
    }
}

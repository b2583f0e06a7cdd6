/*
 * Deactivates its own GameObject at Start unless the persisted "dailyRewardUnlocked" flag is true.
 * It never reactivates it.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

namespace DailyReward
{
    public class DailyRewardUnlockedChecker : MonoBehaviour
    {
        void Start()
        {
            if (!ObscuredPrefs.GetBool("dailyRewardUnlocked", false))
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}

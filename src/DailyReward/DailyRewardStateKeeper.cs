using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace DailyReward
{
    /// <summary>
    /// помоает контролировать состояние отдельных наград
    /// </summary>
    public static class DailyRewardStateKeeper
    {
        //полное время дня
        private const int TIME_IN_MINUTES = 1440;

        /// <summary>
        /// Minutes since DateTime's epoch, in local time. The default of 0 makes RewardTimeHasCome
        /// true on first launch.
        /// </summary>
        private const string TIME_MARK_PPK = "lastGetRewardTime";
        public static long TimeMarkInMinutes
        {
            get => ObscuredPrefs.GetLong(TIME_MARK_PPK, 0);
            set => ObscuredPrefs.SetLong(TIME_MARK_PPK, value);
        }
        
        private const string DAY_PPK = "day";
        public static int CurrentDay
        {
            // -1 means no day has started yet.
            get => ObscuredPrefs.GetInt(DAY_PPK, -1);
            set => ObscuredPrefs.SetInt(DAY_PPK, value);
        }
        
        private const string STATE_PPK = "dayState";
        public static DailyRewardState State
        {
            get => (DailyRewardState)ObscuredPrefs.GetInt(STATE_PPK, 0);
            set => ObscuredPrefs.SetInt(STATE_PPK, (int)value);
        }

        public static void ChangeDay(int day)
        {
            CurrentDay = day;
            State = DailyRewardState.NotRecived;
        }

        /// <summary>
        /// проверяет если время с момента получения награды если оно больше 1 дня, то награда готова
        /// </summary>
        /// <returns></returns>
        public static bool RewardTimeHasCome()
        {
            // Needs strictly more than 1440 minutes since the mark.
            return NowTimeInMinutes() - TimeMarkInMinutes > TIME_IN_MINUTES;
        }

        public static bool RewardTimeHasSkipped()
        {
            //Если время с последнего сохранения > 2х дней
            return NowTimeInMinutes() - TimeMarkInMinutes > TIME_IN_MINUTES * 2;
        }

        //дает время с настоящего времени до времени получения + 1 день
        public static long MinutesToNextPrize()
        {
            // For example, a mark set 1000 minutes ago gives 440. The result goes negative once
            // the day has passed.
            return TIME_IN_MINUTES - (NowTimeInMinutes() - TimeMarkInMinutes);
        }

        public static void RememberCurrentTimeInTimeMark()
        {
            TimeMarkInMinutes = NowTimeInMinutes();
        }

        public static long NowTimeInMinutes()
        {
            // Uses DateTime.Now, so changes to the device clock or time zone move every result.
            return DateTime.Now.Ticks / TimeSpan.TicksPerMinute;
        }
    }
}

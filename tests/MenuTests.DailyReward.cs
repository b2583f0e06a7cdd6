/*
 * Tests of the menu's daily reward panel. Each case writes a saved progress straight into
 * DailyRewardStateKeeper's static fields through Daily, loads or reloads the menu, drives it with
 * typed commands, then checks the day label, which covers and buttons exist, the bank and the kept
 * state. Some cases rewrite the progress mid-test and rely on the next frame or a Reload to pick
 * it up.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DailyReward;
using Xunit;

namespace Tests
{
    /// <summary>The daily reward panel, its states and day change.</summary>
    public partial class MenuTests
    {
        /// <summary>A saved daily-reward progress: day index, its state, and minutes since the reward was taken.</summary>
        static void Daily(int day, DailyRewardState state, long minutesAgo)
        {
            DailyRewardStateKeeper.CurrentDay = day;
            DailyRewardStateKeeper.State = state;
            // The mark counts back from the keeper's own NowTimeInMinutes, the clock the menu
            // reads, so minutesAgo = 1500 puts the take 25 hours in the past.
            DailyRewardStateKeeper.TimeMarkInMinutes = DailyRewardStateKeeper.NowTimeInMinutes() - minutesAgo;
        }

        /// <summary>
        /// The label is compared with its rich-text tags, e.g. "DAY &lt;i&gt;1&lt;/i&gt;".
        /// </summary>
        static string Day => Text("DailyRewardDay");

        [Fact]
        public void DailyReward_GetReward_AddsCoinsToBank()
        {
            // Nothing saved: fresh progress opens day 1, with day 2 still covered.
            Load("menu");
            Assert.True(Shown("DailyRewardPanel"));
            Assert.Equal("DAY <i>1</i>", Day);
            Assert.False(Shown("Day1Cover"));
            Assert.True(Shown("Day2Cover"));
            Type("click GetReward");
            // The day-1 reward is 100 C, both drawn and saved under Bank.
            Assert.Equal("100 C", Text("Bank"));
            Assert.Equal(100, ObscuredPrefs.GetInt("Bank"));
            Assert.False(Shown("GetReward"));
        }

        [Fact]
        public void DailyReward_GetRewardThenX2_PaysDoubleCoinsAndTheDaysFuel()
        {
            // Day index 0 was fully taken (ReceivedX2) 1500 minutes ago, more than a day, so the
            // menu offers index 1, drawn as DAY 2.
            Daily(0, DailyRewardState.ReceivedX2, 1500);
            Load("menu");
            Assert.Equal("DAY <i>2</i>", Day);
            Type("click GetReward");
            Assert.Equal("200 C", Text("Bank"));
            Assert.Equal("11", Text("FuelCount"));
            // After the plain take the state is Received, which still leaves the x2 button to
            // press.
            Assert.Equal(DailyRewardState.Received, DailyRewardStateKeeper.State);
            // The bank goes 200 → 400 and fuel 11 → 12, so the x2 take pays the coins again plus
            // one more fuel; wait 1 lets the panel redraw.
            Type("click GetRewardX2", "wait 1");
            Assert.Equal("400 C", Text("Bank"));
            Assert.Equal("12", Text("FuelCount"));
            Assert.False(Shown("GetRewardX2"));
            // Just after the take the timer shows a full day; either reading is accepted because a
            // minute boundary may pass.
            Assert.Matches(@"^(24H 0M|23H 59M)$", Text("DailyRewardTimer"));
            NoScriptErrors();
        }

        [Fact]
        public void DailyReward_SkippedDays_PopupShowsAndResetStartsFromDayOne()
        {
            // Index 2 was taken three days and ten minutes ago, so days were missed and the
            // skipped popup opens on load.
            Daily(2, DailyRewardState.ReceivedX2, 3 * 1440 + 10);
            Load("menu");
            Assert.True(Shown("RewardSkippedPopup"));
            Type("click ResetProgress");
            Assert.False(Shown("RewardSkippedPopup"));
            Assert.Equal("DAY <i>1</i>", Day);
            Assert.True(Shown("GetReward"));
            NoScriptErrors();
        }

        [Fact]
        public void DailyReward_TakenTodayWaitsThenDayChangesAndLastDayEnds()
        {
            // Taken an hour ago: the panel stays shut and, opened, counts down.
            Daily(2, DailyRewardState.ReceivedX2, 60);
            Load("menu");
            Assert.False(Shown("DailyRewardPanel"));
            Assert.False(Shown("RewardSkippedPopup"));
            Type("click OpenDailyReward", "wait 1");
            Assert.Equal("DAY <i>3</i>", Day);
            Assert.False(Shown("GetReward") || Shown("GetRewardX2"));
            Assert.Matches(@"^(23H 0M|22H 59M)$", Text("DailyRewardTimer"));
            // The countdown reaching zero moves to the next day.
            Daily(2, DailyRewardState.ReceivedX2, 1440);
            Type("wait 1");
            Assert.Equal("DAY <i>4</i>", Day);
            Assert.False(Shown("Day4Cover"));
            Assert.True(Shown("GetReward"));
            // The last day pays its special prize, then the rewards end.
            Daily(5, DailyRewardState.Received, 1441);
            Reload();
            Assert.Equal("DAY <i>7</i>", Day);
            Type("click GetReward", "click GetRewardX2");
            Assert.Equal(2, ObscuredPrefs.GetInt("CAR_0Spoiler"));
            Assert.Equal(2000, ObscuredPrefs.GetInt("Bank"));
            // Pushing the mark a further 1500 minutes back puts the next day past the last, so the
            // reload ends the rewards.
            DailyRewardStateKeeper.TimeMarkInMinutes -= 1500;
            Reload();
            Assert.Equal(DailyRewardState.End, DailyRewardStateKeeper.State);
            Assert.Equal("DAY <i>7</i>", Day);
            Assert.False(Shown("GetReward") || Shown("GetRewardX2") || Shown("DailyRewardTimer"));
            NoScriptErrors();
        }

        [Fact]
        public void DailyReward_SkippedAfterTheLastDay_ResetLetsDayOneBeTaken()
        {
            // Even from the End state, missed days still bring the popup, and the reset reopens
            // day 1.
            Daily(6, DailyRewardState.End, 3 * 1440 + 10);
            Load("menu");
            Type("click ResetProgress");
            Assert.Equal("DAY <i>1</i>", Day);
            Assert.True(Shown("GetReward"));
        }
    }
}

/*
 * Tests of the garage menu scene built on GameTest's Load, Type and Find. Each case seeds
 * ObscuredPrefs or the shared levels asset, loads the menu, drives it with typed commands such as
 * click, wait, slide, mouse and press, then checks UI texts, which named objects exist and saved
 * keys. Fuel marks are written relative to FuelSystem's own minute clock, so refill cases can be
 * stated as minutes ago. The helpers here are shared with the daily reward cases in the other part
 * of this partial class.
 */
using System;
using System.Linq;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using Levels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The garage menu scene (split over MenuTests*.cs by topic).</summary>
    public partial class MenuTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one.
        /// </summary>
        public MenuTests()
        {
            // The levels asset is shared by every scene and test; a win is only what a test sets.
            Assets.Levels.PlayerWonCurrentLevel = false;
        }

        /// <summary>
        /// Taken from FuelSystem so that the marks tests write agree with the clock the fuel code
        /// reads.
        /// </summary>
        static long NowMinutes => FuelSystem.NowTimeInMinutes();

        /// <summary>Loads the menu again (as the program's "load") and runs its first frames.</summary>
        static void Reload() => Type("load menu", "wait 0.1");

        /// <summary>
        /// Unity's FindObjectsOfType skips inactive objects, so this is false both for a missing
        /// object and for a hidden one.
        /// </summary>
        static bool Shown(string name) => UnityEngine.Object.FindObjectsOfType<GameObject>().Any(g => g.name == name);

        /// <summary>
        /// Reads the displayed string, formatting included, e.g. "10,000 C".
        /// </summary>
        static string Text(string name) => Program.Find<Text>(name).text;

        /// <summary>Runs frames (and lets wall-clock delays in scripts elapse) until done.</summary>
        static void WaitUntil(Func<bool> done, float simSeconds = 60)
        {
            for (float t = 0; !done(); t += 0.5f)
            {
                // The check runs before each step, so with the default 60 there are at most 120
                // half-second steps before the test fails.
                Assert.True(t < simSeconds, "timed out");
                Type("wait 0.5");
                // The short sleep lets real time pass as well, for scripts that wait on the wall
                // clock.
                Thread.Sleep(10);
            }
        }

        static void Near(Color expected, Color actual)
        {
            // Compares only r, g and b to two decimal places; alpha is ignored.
            Assert.Equal(expected.r, actual.r, 2);
            Assert.Equal(expected.g, actual.g, 2);
            Assert.Equal(expected.b, actual.b, 2);
        }

        [Fact]
        public void Garage_ShowsBankCarShopMarketAndGoSingleSpendsFuel()
        {
            Load("menu");
            // A fresh save has an empty bank and the Hatchback as CAR_0.
            Assert.Equal("0 C", Text("Bank"));
            Assert.Equal("Hatchback", ObscuredPrefs.GetString("CAR_0"));
            Assert.Equal("CAR_0", Find<Car>().name);
            // The store answers unpaid, so the coins come only once the test itself pays.
            Type("click GoIAP", "click AddCash");
            Assert.Equal("0 C", Text("Bank"));
            // The static paid flag makes the next AddCash purchase succeed, paying 10,000 C.
            UnityEngine.Purchasing.Store.paid = true;
            Type("click AddCash");
            Assert.Equal("10,000 C", Text("Bank"));
            Assert.Equal(10000, ObscuredPrefs.GetInt("Bank"));
            Type("click OpenMisteryBoxPanel");
            Assert.True(Shown("MisteryBoxPanel"));
            Type("click GoNewCars1");
            Assert.Equal("Roadster", Text("NewCarName"));
            Assert.Equal("45,000 C", Text("NewCarPrice"));
            Type("click GoSingle", "wait 0.1");
            Assert.Equal("open_city", Application.loadedLevelName);
            // Going to the city spends one fuel, leaving 9.
            Assert.Equal(9, ObscuredPrefs.GetInt("fuelCount"));
        }

        [Fact]
        public void GoSingle_WithoutFuel_StaysAndShowsLowFuelPopup()
        {
            ObscuredPrefs.SetInt("fuelCount", 0);
            // With no fuel and the mark set to now, the next free refill is one 15-minute interval
            // away, drawn as 0h 15m or 0h 14m.
            ObscuredPrefs.SetLong("lastZeroFuelTime", NowMinutes);
            Load("menu");
            Type("click GoSingle", "wait 0.1");
            Assert.Equal("menu", Application.loadedLevelName);
            Assert.Equal("not enough fuel!", Text("FuelPopupHeader"));
            Assert.Matches(@"^Refill fuel free in <i>0h 1[45]m</i>$", Text("TimeToUpdateFuel"));
            Assert.Equal(0, ObscuredPrefs.GetInt("fuelCount"));
            // A level start refused the same way leaves level mode off.
            Type("click OpenLevels", "click PlayLevel", "wait 0.1");
            Assert.Equal("menu", Application.loadedLevelName);
            Assert.False(Assets.Levels.LevelIsOnNow);
            NoScriptErrors();
        }

        [Fact]
        public void Prizes_EachBigBoxPrizeLandsOnTheKeysTheCarReads()
        {
            Load("menu");
            Menu menu = Find<Menu>();
            // The small box has no prizes; each big-box prize is applied through Win_Prize, and
            // together they give 25,000 C and wheels 4 and 5.
            Assert.Empty(menu.GetPrizes(UnityTemplateProjects.LootboxMechanic.Data.BoxType.Small));
            foreach (var prize in menu.GetPrizes(UnityTemplateProjects.LootboxMechanic.Data.BoxType.Big))
                menu.Win_Prize(prize);
            Assert.Equal("25,000 C", Text("Bank"));
            Assert.Equal(1, ObscuredPrefs.GetInt("CAR_0Wheel4Owned"));
            Assert.Equal(1, ObscuredPrefs.GetInt("CAR_0Wheel5Owned"));
            // The garage car built again reads the engine and body-part prizes.
            Reload();
            Car car = Find<Car>();
            Assert.Equal(60, car.THP);
            Assert.Equal(35, car.grip_increase);
            Assert.True(Shown("Wing"));
            Assert.True(Shown("Race"));
            NoScriptErrors();
        }

        [Fact]
        public void Fuel_ShowsCountPopupAndRewardClosesItAtCap()
        {
            // Nine is one below the cap of 10, so the ad reward reaches the cap and closes the
            // popup.
            ObscuredPrefs.SetInt("fuelCount", 9);
            ObscuredPrefs.SetLong("lastZeroFuelTime", NowMinutes);
            Load("menu");
            Assert.Equal("9", Text("FuelCount"));
            Type("click OpenFuelPopup");
            Assert.Equal("replenish fuel", Text("FuelPopupHeader"));
            Type("click ShowRewardAd");
            Assert.Equal("10", Text("FuelCount"));
            Assert.Equal(10, ObscuredPrefs.GetInt("fuelCount"));
            Assert.False(Shown("LowFuelPopup"));
        }

        /// <summary>Menu load refills: fuel and minutes since the mark → fuel shown, and whether the mark restarts.</summary>
        static void Refill(int fuel, long minutesAgo, int expected, bool markRestarts)
        {
            ObscuredPrefs.SetInt("fuelCount", fuel);
            ObscuredPrefs.SetLong("lastZeroFuelTime", NowMinutes - minutesAgo);
            // Reloading runs the menu-load refill on the values just written.
            Reload();
            Assert.Equal(expected.ToString(), Text("FuelCount"));
            long mark = ObscuredPrefs.GetLong("lastZeroFuelTime");
            // A restarted mark must be within a minute of now; a kept mark must not have moved
            // later than the one written.
            Assert.True(markRestarts ? NowMinutes - mark <= 1 : mark < NowMinutes - minutesAgo + 1, "time mark");
        }

        [Fact]
        public void Fuel_RefillsWholeIntervalsUpToCapOnly()
        {
            // 47 minutes holds three whole 15-minute intervals: 2 + 3 = 5, and the mark restarts.
            Refill(2, 47, 5, true);
            // 100 minutes holds six intervals: 8 + 6 = 14, cut to the cap of 10.
            Refill(8, 100, 10, true);
            // 10 minutes is under one interval, so the count stays 4 and the mark is kept.
            Refill(4, 10, 4, false);
            // Fuel above the cap (from rewards) is neither refilled nor cut.
            Refill(12, 100, 12, false);
        }

        [Fact]
        public void Fuel_RefillsOneAfterExactlyOneInterval()
        {
            // The one-shot timer fires at the interval plus 100 ms, i.e. at exactly 15 whole minutes.
            Refill(4, 15, 5, true);
        }

        [Fact]
        public void Fuel_ClockMovedBack_RestartsMarkWithoutLosingFuel()
        {
            // The saved mark lies an hour ahead of the clock.
            Refill(3, -60, 3, true);
        }

        [Fact]
        public void OfferCountdown_StartsADayAheadAndRedrawsEachSecond()
        {
            Load("menu");
            Assert.Matches(@"^(2 day 0 hours 00:00|1 day 23 hours 59:5\d)$", Text("OfferTime"));
            // The first load saves the offer end in seconds, one day (86400 s) ahead less up to 10
            // s of elapsed time.
            Assert.InRange(ObscuredPrefs.GetLong("fakeTimerTimeMark") - FakeTimer.NowTimeInSeconds(), 86390, 86400);
            // An end 3725 s ahead is 1 h 2 min 5 s; the redraw within 1.1 s shows 02:02 to 02:05
            // in its minutes and seconds.
            ObscuredPrefs.SetLong("fakeTimerTimeMark", FakeTimer.NowTimeInSeconds() + 3725);
            Type("wait 1.1");
            Assert.Matches(@"^1 day 1 hours 02:0[2-5]$", Text("OfferTime"));
        }

        [Fact]
        public void LevelPicker_BrowsesLocksAndPlaysOpenLevel()
        {
            Load("menu");
            Type("click OpenLevels");
            Assert.Equal("level 1/4", Text("LevelTitle"));
            Assert.Equal("500 C", Text("LevelReward"));
            Assert.Equal("60 SEC.", Text("LevelTime"));
            Assert.Equal("2000 POINTS.", Text("LevelPoints"));
            Assert.False(Shown("Level1Cover"));
            // At the start only level 1 is open; level 2 is still covered.
            Assert.True(Shown("Level2Cover"));
            Type("click NextLevel");
            Assert.Equal("level 2/4", Text("LevelTitle"));
            Assert.Equal("Rim #3", Text("LevelPrizeName"));
            // The locked level's play button is not interactable, so the click that follows leaves
            // the menu loaded.
            Assert.False(Program.Find<Button>("PlayLevel").interactable);
            Type("click PlayLevel", "wait 0.1");
            Assert.Equal("menu", Application.loadedLevelName);
            Type("click Level1", "click PlayLevel", "wait 0.1");
            Assert.Equal("open_city", Application.loadedLevelName);
            // Playing an open level loads the city with LevelMode saved as 1 and index 0 as the
            // current level.
            Assert.Equal(1, ObscuredPrefs.GetInt("LevelMode"));
            Assert.Equal(0, Assets.Levels.CurrentPlayableLevelIndex);
        }

        /// <summary>A win on that level (as the level mode sets it) seen by the next menu load.</summary>
        static void WinLevel(int played, int lastOpen)
        {
            LevelsSO so = Assets.Levels;
            so.CurrentPlayableLevelIndex = played;
            so.LastOpenLevelIndex = lastOpen;
            so.PlayerWonCurrentLevel = true;
            // The reload makes the menu load see the win; opening the picker builds the covers and
            // passed markers that tests check.
            Reload();
            Type("click OpenLevels");
        }

        [Fact]
        public void LevelUnlock_PrizeAndNextLevelOnceOnlyForTheFurthestLevel()
        {
            Load("menu");
            // Index 1 is the furthest open level, so the win opens index 2 and pays its prize,
            // wheel 3.
            WinLevel(1, 1);
            Assert.Equal(2, Assets.Levels.LastOpenLevelIndex);
            Assert.Equal(1, ObscuredPrefs.GetInt("CAR_0Wheel3Owned"));
            Assert.False(Shown("Level3Cover"));
            Assert.True(Shown("Level2Passed"));
            // Once: the next menu load grants nothing more.
            ObscuredPrefs.DeleteKey("CAR_0Wheel3Owned");
            Reload();
            Assert.Equal(0, ObscuredPrefs.GetInt("CAR_0Wheel3Owned"));
            // Replaying an earlier level pays its prize but opens nothing.
            WinLevel(1, 2);
            Assert.Equal(2, Assets.Levels.LastOpenLevelIndex);
            Assert.Equal(1, ObscuredPrefs.GetInt("CAR_0Wheel3Owned"));
            // The last level: its prize, no index past the end, every level passed.
            WinLevel(3, 3);
            Assert.Equal(3, Assets.Levels.LastOpenLevelIndex);
            Assert.Equal(40, ObscuredPrefs.GetInt("CAR_0PowerIncrease"));
            Assert.True(Shown("Level4Passed"));
            NoScriptErrors();
        }

        [Fact]
        public void Paint_PalettePickSavesCarColourAndVinylColour()
        {
            Load("menu");
            // The hue slider goes to 0.5, then the pointer is pressed at a point on the palette;
            // paint mode lasts while the button is held.
            Type("slide HueSlider 0.5", "mouse 1050 390", "press Mouse0");
            // The palette is tinted with the slider's pure hue.
            Near(Color.HSVToRGB(0.5f, 1, 1), Program.Find<Image>("Palette").color);
            Menu menu = Find<Menu>();
            Assert.True(menu.paint_mod);
            // The expected pick at that pointer position is hue 0.5 with saturation and value
            // 0.95.
            Color picked = Color.HSVToRGB(0.5f, 0.95f, 0.95f);
            Near(picked, Program.Find<Image>("ColorIndicator").color);
            // The body colour is saved as a Vector3 of r, g and b and is also drawn on the car's
            // livery canvas.
            Vector3 saved = ObscuredPrefs.GetVector3("CAR_0BodyColor");
            Near(picked, new Color(saved.x, saved.y, saved.z));
            Near(picked, menu.car.livery_canvas.transform.Find("color").GetComponent<Image>().color);
            Type("release Mouse0", "wait 0.1");
            Assert.False(menu.paint_mod);
            // Resetting the vinyl colour gives it the picked body colour; resetting to white saves
            // (1, 1, 1).
            Type("click ResetVinylColor");
            Near(picked, Program.Find<Image>("CarVinyl").color);
            Type("click ResetColorToWhite");
            Assert.Equal(Vector3.one, ObscuredPrefs.GetVector3("CAR_0BodyColor"));
            NoScriptErrors();
        }

        [Fact]
        public void SingleplayerProgress_ShowsEventAndLevelShares()
        {
            for (int i = 0; i < 100; i++)
                ObscuredPrefs.SetInt("Event" + (i * 4) + "Passed", 1);
            // Last open index 2 of four levels gives 50.00 % and a slider value of 0.5.
            Assets.Levels.LastOpenLevelIndex = 2;
            Load("menu");
            Assert.Equal("25.00 %", Text("OpenWorldPercent"));
            Assert.Equal("50.00 %", Text("LevelsPercent"));
            Assert.Equal(0.5f, Program.Find<Slider>("LevelsSlider").value);
        }

        [Fact]
        public void VinylButton_CyclesThroughLogos()
        {
            Load("menu");
            Image icon = Program.Find<Image>("VinylsIcon");
            var seen = new System.Collections.Generic.List<string>();
            for (int i = 0; i < 60; i++)
            {
                Type("wait 0.02");
                // The sprite name is recorded only when it changes, so each entry is one step of
                // the cycle.
                if (icon.sprite != null && (seen.Count == 0 || seen[^1] != icon.sprite.name))
                    seen.Add(icon.sprite.name);
            }
            Assert.True(seen.Count >= 6);
            for (int i = 1; i < seen.Count; i++)
                Assert.Equal("logo" + (int.Parse(seen[i - 1].Substring(4)) + 1) % 3, seen[i]);
        }
    }
}

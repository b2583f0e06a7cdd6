/*
 * Tests of the open_city scene reached from the menu: map events, event races, the boss race and
 * level mode. Each case may seed saved events or level progress, enters the city with GoSingle
 * (optionally after the launch scene), and reads the text dump from show through Shown and
 * AllShown. Most race cases advance a car by calling ActivateNextCheckPoint on its current
 * checkpoint rather than steering, so laps and finishes arrive within a bounded number of frames.
 * Level mode cases change the shared levels asset and put it back in finally blocks, because the
 * asset outlives a test.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using Levels;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>In open_city: map events, races, the boss race, level mode.</summary>
    public class RaceTests : GameTest
    {
        /// <summary>
        /// A saved game whose events are all the given race (0 Sprint, 1 Circuit) with 2 laps and a
        /// 900 C reward, slot i at place i, and the car saved inside event 0's trigger at (-30, 0, 60).
        /// </summary>
        static void SavedEvents(int race)
        {
            ObscuredPrefs.SetInt("NewEvents", 1);
            // Only slots 0 to 4 are written, and slot i is placed at position i.
            for (int i = 0; i < 5; i++)
            {
                ObscuredPrefs.SetInt("Event" + i + "Pos", i);
                ObscuredPrefs.SetInt("Event" + i + "Race", race);
                ObscuredPrefs.SetInt("Event" + i + "RaceLaps", 2);
                ObscuredPrefs.SetInt("Event" + i + "Reward", 900);
            }
            // The saved position puts the car at event 0 on load, which is why START RACE? is
            // asked without driving.
            ObscuredPrefs.SetVector3("car_pos", new Vector3(-30, 0.5f, 58));
        }

        /// <summary>From the garage (after the launch scene's global manager, if asked) into the city.</summary>
        Gameplay_UI EnterCity(bool fromLaunch)
        {
            if (fromLaunch)
            {
                Load("launch");
                // The menu is loaded by the typed command, so the launch scene's manager stays
                // alive in the way a scene change leaves it.
                Type("load menu", "wait 0.1");
            }
            else
                Load("menu");
            // wait 0.3 lets open_city load and Gameplay_UI start before Find looks for it.
            Type("click GoSingle", "wait 0.3");
            return Find<Gameplay_UI>();
        }

        static string Shown(string screen, string name)
        {
            // Returns the text after "name: " on the first matching line, or null when no such
            // line exists; tests use null to show that a label is gone.
            return screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "))?.Substring(name.Length + 2);
        }

        static string[] AllShown(string name)
        {
            // Takes a fresh dump and returns every matching line, one for each object of that
            // name, e.g. one EventTitle per open event.
            return Type("show").Split('\n').Where(l => l.StartsWith(name + ": ")).Select(l => l.Substring(name.Length + 2)).ToArray();
        }

        static void WaitUntil(Func<bool> done, float limit)
        {
            // Steps half-second frames until done or the limit; done is checked once more after
            // the loop, so a result reached on the last step still passes.
            for (float t = 0; t < limit && !done(); t += 0.5f)
                Type("wait 0.5");
            Assert.True(done());
        }

        /// <summary>The car reaches its next checkpoints as the GPS reports them, one a frame, until done.</summary>
        static void Drive(Race race, Car car, Func<bool> done)
        {
            for (int i = 0; i < 20 && !done(); i++)
            {
                // Activating the checkpoint the car is at stands for crossing it; at most 20
                // frames, so a whole race must fit in 20 checkpoints.
                race.checkpoints.GetChild(car.checkpoint).GetComponent<Checkpoint>().ActivateNextCheckPoint(car);
                Type("wait 0.02");
            }
            Assert.True(done());
        }

        [Fact]
        public void MapEvents_ShownOnTheMinimapAndTheBigMapTeleportsToOne()
        {
            Gameplay_UI ui = EnterCity(false);
            Vector3 start = ui.car.transform.position;
            Assert.Equal(5, ui.events.Length);
            Assert.Equal(5, AllShown("EventTitle").Length);
            // Near events (within 150) are markers on the map, far ones arrows at its edge.
            int near = ui.events.Count(e => Vector3.Distance(e.transform.position, start) < 150);
            // Events within 150 of the start count as near; the range 1 to 4 makes sure the case
            // tests both markers and edge arrows.
            Assert.InRange(near, 1, 4);
            // Children 1 to 5 hold the five events, so event e maps to child e + 1, as used
            // further down.
            Assert.Equal(near, Enumerable.Range(1, 5).Count(i => ui.map_events.GetChild(i).gameObject.activeSelf));
            Assert.Equal(5 - near, Enumerable.Range(1, 5).Count(i => ui.far_events.GetChild(i).gameObject.activeSelf));

            Type("click OpenMap", "wait 0.05");
            Assert.Equal("MAP", Shown(Type("show"), "BigMapTitle"));
            Assert.Equal(5, Enumerable.Range(1, 5).Count(i => ui.map_events.GetChild(i).Find("EventButton").gameObject.activeInHierarchy));
            // Two-finger touches: the pair spreads from 100–200 to 60–240, which zooms, and the
            // last one swaps the corners, which turns the map.
            Type("touch 100 100 200 200", "touch 80 80 220 220", "touch 60 60 240 240", "touch 60 240 240 60");
            Assert.InRange(ui.map_pivot.localScale.x, 1.5f, 3f);
            Assert.NotEqual(0, ui.map_pivot.localEulerAngles.z);
            // A touch with no points ends the gesture.
            Type("touch");

            Type("click EventButton");
            Assert.Equal("TELEPORT TO THE EVENT?", Shown(Type("show"), "TeleportTitle"));
            Type("click AcceptTeleport");
            Vector3 at = ui.car.transform.position;
            // The event is found by matching the car's x and z within 0.01; the car lands 2.5 to 3
            // above the event.
            int e = Array.FindIndex(ui.events, ev => Mathf.Abs(ev.transform.position.x - at.x) < 0.01f && Mathf.Abs(ev.transform.position.z - at.z) < 0.01f);
            Assert.True(e >= 0);
            Assert.InRange(at.y, 2.5f, 3f);
            Assert.Null(Shown(Type("show"), "BigMapTitle"));
            // Closing the big map turns it back to no rotation.
            Assert.Equal(Quaternion.identity, ui.map_pivot.localRotation);
            // The wait lets the car settle on the event so the race confirmation appears.
            Type("wait 1.5");
            Assert.Equal("START RACE?", Shown(Type("show"), "RaceConfirmationTitle"));
            // The car standing on the event is drawn on its minimap marker.
            Assert.True(Vector3.Distance(ui.map_player_pivot.position, ui.map_events.GetChild(e + 1).position) < 2);
            NoScriptErrors();
        }

        [Fact]
        public void Events_AreSeededOnce_AndAReloadKeepsThem()
        {
            Gameplay_UI ui = EnterCity(false);
            int[] Slots(string key) => Enumerable.Range(0, 400).Select(i => ObscuredPrefs.GetInt("Event" + i + key)).ToArray();
            int[] rewards = Slots("Reward"), races = Slots("Race"), laps = Slots("RaceLaps");
            for (int i = 0; i < 400; i++)
            {
                // Each reward is 500 + 30 × i plus 0, 50 or 100; e.g. slot 10 holds 800, 850 or
                // 900.
                Assert.Contains(rewards[i] - (500 + 30 * i), new[] { 0, 50, 100 });
                Assert.Equal(i % 8, ObscuredPrefs.GetInt("Event" + i + "Pos"));
                Assert.InRange(races[i], 0, 1);
                Assert.InRange(laps[i], 2, 4);
            }
            // Sorted, because the order of the shown events is not fixed.
            string[] shown = AllShown("EventInfo").OrderBy(s => s).ToArray();

            Type("click Pause", "click ReloadScene", "wait 0.5");
            // The reload builds a new Gameplay_UI; equal slots after it show the events were not
            // seeded again.
            Assert.NotSame(ui, Find<Gameplay_UI>());
            Assert.Equal(rewards, Slots("Reward"));
            Assert.Equal(races, Slots("Race"));
            Assert.Equal(laps, Slots("RaceLaps"));
            Assert.Equal(shown, AllShown("EventInfo").OrderBy(s => s));
            NoScriptErrors();
        }

        [Fact]
        public void Race_AtAnEventCountsDownAndAWinPaysRewardExpAndListsTheFinish()
        {
            SavedEvents(0);
            Gameplay_UI ui = EnterCity(true);
            Assert.Equal("START RACE?", Shown(Type("show"), "RaceConfirmationTitle"));
            Assert.False(ui.finishEventButton.activeSelf); // the pause menu offers FinishEvent only in a race
            Type("click StartRace", "wait 6");
            Assert.True(ui.finishEventButton.activeSelf);
            string screen = Type("show");
            Assert.Equal("3", Shown(screen, "RaceTitle"));
            // Three bots and the player make four places.
            Assert.EndsWith("/4", Shown(screen, "Place")); // three bots and the player
            Type("wait 2.6");
            Assert.Equal("GO", Shown(Type("show"), "RaceTitle"));
            Assert.True(ui.gps_arrow.gameObject.activeSelf);

            Type("press UpArrow");
            // Holding UpArrow must finish the sprint within 20 simulated seconds.
            WaitUntil(() => ui.current_race.finished, 20);
            screen = Type("show");
            Assert.Equal("YOU WIN", Shown(screen, "RaceTitle"));
            Assert.Equal("1/4", Shown(screen, "Place"));
            Assert.Equal("+ 900 C", Shown(screen, "RaceReward"));
            Assert.Equal("YOU", Shown(screen, "PlayerName"));
            Assert.Equal("900 C", Shown(screen, "Reward"));
            // The doubled amount is only offered here; the bank holds the single 900.
            Assert.Equal("1800 C", Shown(screen, "DoubleReward"));
            Assert.Equal(900, ObscuredPrefs.GetInt("Bank"));
            // The saved experience equals 800 / 7 in integer division, which is 114.
            Assert.Equal(800 / 7, ObscuredPrefs.GetInt("PlayerExp"));

            Type("release UpArrow", "click CloseDoubleReward", "click RaceOK", "wait 0.5");
            Assert.False(ui.engine_popup.activeSelf);
            Assert.Null(Shown(Type("show"), "Lap"));
            Assert.Equal(1, ObscuredPrefs.GetInt("Event0Passed"));
            // Event 0 is marked passed, so four of the five events remain on the map.
            Assert.Equal(4, AllShown("EventTitle").Length); // four open events after one win
            NoScriptErrors();
        }

        [Fact]
        public void Race_CircuitLapsAndPlaces_AndTheFifthWinBringsTheBoss()
        {
            SavedEvents(1);
            // With a saved race count of 4, only one event is offered, and winning it brings the
            // boss race.
            ObscuredPrefs.SetInt("AVAILABLE_RACES_QTY", 4);
            Gameplay_UI ui = EnterCity(false);
            Assert.Equal(new[] { "Circuit RACE" }, AllShown("EventTitle"));
            // 8.6 seconds covers the six-second wait plus the 2.6 to GO seen in the sprint case.
            Type("click StartRace", "wait 8.6");
            Race race = ui.current_race;
            Car car = ui.car;
            Assert.Equal("1/2", Shown(Type("show"), "Lap"));

            Drive(race, car, () => car.lap == 2);
            string screen = Type("show");
            Assert.Equal("2/2", Shown(screen, "Lap"));
            Assert.Equal("1/4", Shown(screen, "Place"));
            Drive(race, car, () => race.finished);
            Assert.Equal("YOU WIN", Shown(Type("show"), "RaceTitle"));
            Assert.Equal(900, ObscuredPrefs.GetInt("Bank"));

            Type("click CloseDoubleReward", "click RaceOK", "wait 0.5");
            Assert.Equal(new[] { "BOSS RACE" }, AllShown("EventTitle"));
            NoScriptErrors();
        }

        [Fact]
        public void Race_ALossPaysASixth_DoubleRewardPaysItAgain_EnginePopupEveryThirdClose()
        {
            // With ENGINE_POPUP at 2, the first run's close does not show the engine popup and the
            // second run's close does.
            SavedEvents(1);
            ObscuredPrefs.SetInt("ENGINE_POPUP", 2);
            Gameplay_UI ui = EnterCity(false);
            Type("click StartRace");
            for (int run = 1; run <= 2; run++)
            {
                Type("wait 8.6");
                Race race = ui.current_race;
                Car bot = race.cars.First(c => c.CompareTag("Bot"));
                // A bot runs both laps first and waits at the line, ahead of the player.
                Drive(race, bot, () => bot.WaitMode);
                Drive(race, ui.car, () => ui.ok_button.activeSelf);
                string screen = Type("show");
                Assert.Equal("YOU LOSE", Shown(screen, "RaceTitle"));
                Assert.NotEqual("1/4", Shown(screen, "Place"));
                Assert.Equal("NO, THANK YOU", Shown(screen, "Text"));
                // A loss pays 150 C, a sixth of the 900 reward, and offers 300 C doubled.
                Assert.Equal("150 C", Shown(screen, "Reward"));
                Assert.Equal("300 C", Shown(screen, "DoubleReward"));
                // Run 1: 150. Run 2: 300 after the doubling, plus 150 = 450.
                Assert.Equal(run == 1 ? 150 : 450, ObscuredPrefs.GetInt("Bank"));
                if (run == 1)
                {
                    Type("click GetDoubleReward");
                    // Taking the double pays the 150 again, 150 → 300.
                    Assert.Equal(300, ObscuredPrefs.GetInt("Bank"));
                    Assert.Equal("+ 300 C", Shown(Type("show"), "RaceReward"));
                    Assert.False(ui.engine_popup.activeSelf); // second close since the last popup
                    Type("click TryAgain");
                }
                else
                {
                    Type("click CloseDoubleReward");
                    Assert.Equal("UPGRADE YOUR ENGINE?", Shown(Type("show"), "EnginePopupTitle"));
                    // Closing the double offer pays nothing extra.
                    Assert.Equal(450, ObscuredPrefs.GetInt("Bank"));
                }
            }
            // A race left through the pause menu's FinishEvent is no longer offered there.
            Type("click TryAgain", "wait 8.6", "click Pause", "click FinishEvent", "click Continue", "wait 0.5");
            Assert.False(ui.finishEventButton.activeSelf);
            Assert.False(ui.restartEventButton.activeSelf);
            NoScriptErrors();
        }

        // A bot's finish stops only that bot; the clock and places run on, and the bot stays ahead
        // of a player who reaches the line after it, even one nearer the line than the stopped bot.
        [Fact]
        public void Race_ABotFinishingFirstLeavesTheClockAndPlacesRunning()
        {
            SavedEvents(1);
            Gameplay_UI ui = EnterCity(false);
            Type("click StartRace", "wait 8.6");
            Race race = ui.current_race;
            Car bot = race.cars.First(c => c.CompareTag("Bot"));
            Drive(race, bot, () => bot.WaitMode);
            // The bot's clock value at its finish, compared later to show the clock kept running.
            float botTime = race.race_time;
            Drive(race, ui.car, () => ui.car.lap == 2 && ui.car.checkpoint == race.checkpoints.childCount - 1);
            // The bot stopped 16 m past the line; the player comes up to 12 m before it, short of the 10 m finish.
            Vector3 line = race.checkpoints.GetChild(ui.car.checkpoint).position;
            bot.transform.position = new Vector3(line.x, bot.transform.position.y, line.z + 16);
            ui.car.transform.position = new Vector3(line.x, ui.car.transform.position.y, line.z - 12);
            Type("wait 1");
            Assert.True(race.race_time > botTime + 1);
            Assert.Equal("2/4", Shown(Type("show"), "Place"));
            Drive(race, ui.car, () => ui.ok_button.activeSelf);
            string screen = Type("show");
            Assert.Equal("YOU LOSE", Shown(screen, "RaceTitle"));
            // The total time is the player's own final race_time, formatted by time_to_string.
            Assert.Equal(ui.time_to_string(race.race_time), Shown(screen, "TotalTime"));
            Assert.True(race.race_time > botTime + 1);
            NoScriptErrors();
        }

        [Fact]
        public void BossRace_AfterFiveWinsIsTheOnlyEventAndWinningItLevelsUp()
        {
            SavedEvents(0);
            // With a saved race count of 5, only the boss race is offered.
            ObscuredPrefs.SetInt("AVAILABLE_RACES_QTY", 5);
            Gameplay_UI ui = EnterCity(true);
            Assert.Equal(new[] { "BOSS RACE" }, AllShown("EventTitle"));
            // The boss countdown takes longer; 9.7 seconds reaches GO.
            Type("click StartRace", "wait 9.7");
            string screen = Type("show");
            Assert.Equal("GO", Shown(screen, "RaceTitle"));
            // Places out of 2: only the boss and the player race.
            Assert.Equal("2/2", Shown(screen, "Place"));

            Race race = ui.current_race;
            Drive(race, ui.car, () => race.finished);
            Assert.Equal("YOU WIN", Shown(Type("show"), "RaceTitle"));
            Assert.Equal(2, ObscuredPrefs.GetInt("PlayerLevel"));
            // Winning the boss raises the level to 2 and resets the race count to 0.
            Assert.Equal(0, ObscuredPrefs.GetInt("AVAILABLE_RACES_QTY"));
            Assert.Equal(900, ObscuredPrefs.GetInt("Bank"));

            Type("click CloseDoubleReward", "click RaceOK", "wait 0.5");
            // All five events were saved as sprints, and after the boss they are offered again.
            Assert.Equal(5, AllShown("EventTitle").Count(t => t == "Sprint RACE"));
            NoScriptErrors();
        }

        [Fact]
        public void LevelMode_TutorialCountdownThenTheClockAndScoreTarget()
        {
            try
            {
                Load("menu");
                // With default progress the picker plays level 1.
                Type("click OpenLevels", "click PlayLevel", "wait 0.3");
                Gameplay_UI ui = Find<Gameplay_UI>();
                Car car = ui.car;
                float z = car.transform.position.z;
                Assert.Equal("SCORE DRIFT POINTS BEFORE THE TIME RUNS OUT", Shown(Type("show"), "LevelTutorialText"));
                // Level mode places the car at x = −100, held in wait mode with drift mode on and
                // no map events.
                Assert.Equal(-100, car.transform.position.x, 1);
                Assert.True(car.WaitMode);
                Assert.True(ui.drift_mode_global);
                Assert.Empty(AllShown("EventTitle"));

                Type("click LevelTutorialOK", "wait 3.2");
                string screen = Type("show");
                Assert.Equal("LEVEL 1", Shown(screen, "LevelNumber"));
                Assert.Equal("0/2000", Shown(screen, "LevelPoints"));
                // After the tutorial a start countdown runs; the car stays held through the next
                // 2.5 seconds.
                Assert.Equal("3", Shown(screen, "LevelTime"));
                Type("press UpArrow", "wait 2.5");
                Assert.True(car.WaitMode);
                Type("wait 2");
                screen = Type("show");
                // The 60-second level clock has started, and the car has driven 5 to 100 forward.
                Assert.Equal("59 S", Shown(screen, "LevelTime"));
                Assert.Equal("<size=26>0</size>/2000", Shown(screen, "LevelPoints"));
                Assert.InRange(car.transform.position.z - z, 5, 100);
                NoScriptErrors();
            }
            finally
            {
                // LevelIsOnNow lives on the shared asset, so it is cleared even when an assertion
                // fails.
                Assets.Levels.LevelIsOnNow = false;
            }
        }

        [Fact]
        public void LevelMode_TheScoreTargetWinsCoinsAndPrize_TheClockRunningOutLoses()
        {
            Level third = Assets.Levels.Levels[2];
            // The third level's time is kept to restore it in finally.
            int seconds = third.TimeInSeconds;
            try
            {
                // The saved last open level 1 makes the picker play index 1, which is level 2.
                ObscuredPrefs.SetInt("lastOpenLevel", 1); // level 2: 4000 points, 800 C and Rim #3
                Load("menu");
                Type("click OpenLevels", "click PlayLevel", "wait 6.3");
                Gameplay_UI ui = Find<Gameplay_UI>();
                // One point short of 4000 does not win.
                ui.total_drift_score = 3999;
                Type("wait 1");
                Assert.Null(Shown(Type("show"), "LevelWinTitle"));
                ui.total_drift_score = 4000;
                Type("wait 1");
                string screen = Type("show");
                Assert.Equal("LEVEL COMPLETE", Shown(screen, "LevelWinTitle"));
                Assert.Equal("800 C", Shown(screen, "LevelCoins"));
                Assert.Equal("Rim #3", Shown(screen, "SpecialPrizeName"));
                Assert.Equal(800, ObscuredPrefs.GetInt("Bank"));

                Type("click LevelOK", "wait 0.3");
                // Confirming the win grants wheel 3 and opens the next level.
                Assert.Equal(1, ObscuredPrefs.GetInt("CAR_0Wheel3Owned"));
                Assert.Equal(2, ObscuredPrefs.GetInt("lastOpenLevel"));

                // A two-second clock makes the third level run out quickly, without a score.
                third.TimeInSeconds = 2;
                Type("click OpenLevels", "click PlayLevel", "wait 8.5");
                screen = Type("show");
                Assert.Equal("LEVEL FAILED", Shown(screen, "LevelLoseTitle"));
                Assert.Equal("UPGRADE YOUR ENGINE?", Shown(screen, "EnginePopupTitle"));
                Type("click LevelLoseOK", "wait 0.3");
                Assert.Equal(800, ObscuredPrefs.GetInt("Bank"));
                // A loss pays nothing and leaves the saved progress at 2.
                Assert.Equal(2, ObscuredPrefs.GetInt("lastOpenLevel"));
                NoScriptErrors();
            }
            finally
            {
                third.TimeInSeconds = seconds;
                Assets.Levels.LevelIsOnNow = false;
                Assets.Levels.PlayerWonCurrentLevel = false;
            }
        }

        // The target reached in the clock's last second wins when the clock runs out.
        [Fact]
        public void LevelMode_TheScoreTargetReachedInTheLastSecondWins()
        {
            Level second = Assets.Levels.Levels[1];
            int seconds = second.TimeInSeconds;
            try
            {
                ObscuredPrefs.SetInt("lastOpenLevel", 1); // level 2: 4000 points
                second.TimeInSeconds = 2;
                Load("menu");
                Type("click OpenLevels", "click PlayLevel", "wait 7.3");
                // After 7.3 seconds the two-second clock has one second left.
                Assert.Equal(1, Find<GameLevelContorller>().SecondsToEndLevel);
                Find<Gameplay_UI>().total_drift_score = 4000;
                // The target is met one second before the end, so the clock's run-out shows only
                // the win.
                Type("wait 1");
                string screen = Type("show");
                Assert.Equal("LEVEL COMPLETE", Shown(screen, "LevelWinTitle"));
                Assert.Null(Shown(screen, "LevelLoseTitle"));
                NoScriptErrors();
            }
            finally
            {
                second.TimeInSeconds = seconds;
            }
        }
    }
}

/*
 * Runs the game through the menu and the open_city scene to check the player's car. It covers
 * saved wheel, colour and vinyl settings applied at spawn and again on a copy fed the same car
 * data, keyboard and on-screen driving, photo-mode touches, and drift scores paid into the bank.
 * Tests write ObscuredPrefs before loading and drive play with Type commands such as click, press,
 * release, wait, slide, touch and show. They read the HUD back from the text that show returns,
 * split by Shown, and every test calls NoScriptErrors after its checks.
 */
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>In open_city: the player's car and its saved looks, driving, drift score.</summary>
    public class CarTests : GameTest
    {
        /// <summary>The menu gives the first car (CAR_0) and GoSingle loads the city, which spawns it.</summary>
        Car EnterCity()
        {
            Load("menu");
            Type("click GoSingle", "wait 0.2");
            return Find<Gameplay_UI>().car;
        }

        static string Shown(string screen, string name)
        {
            // Returns the text after "name: " on the first matching line: for the line "Speed: 87"
            // and the name "Speed" the substring starts at 5 + 2 = 7 and gives "87". First throws
            // when no line matches, so a missing HUD entry fails the test at this call.
            return screen.Split('\n').First(l => l.StartsWith(name + ": ")).Substring(name.Length + 2);
        }

        // Rim 1 shown, mounts moved outward by the 0.05 spacer, collider radius 0.4, red rim.
        static void AssertFrontWheels(Car car)
        {
            foreach (string side in new[] { "FL", "FR" })
            {
                Transform mount = car.transform.Find(side);
                Transform wheel = mount.Find("Wheel");
                Assert.False(wheel.GetChild(0).gameObject.activeSelf);
                Assert.True(wheel.GetChild(1).gameObject.activeSelf);
                // Abs lets one expected value check both mounts, whatever sign each one's x has.
                Assert.Equal(0.85f, Mathf.Abs(mount.localPosition.x), 3);
                Assert.Equal(0.4f, mount.Find("Collider").GetComponent<WheelCollider>().radius, 3);
                Color rim = wheel.GetChild(1).GetComponent<MeshRenderer>().materials[0].color;
                // Only r, g and b are compared, so the rim's alpha is not checked.
                Assert.Equal((1f, 0f, 0f), (rim.r, rim.g, rim.b));
            }
        }

        [Fact]
        public void PlayerCar_SpawnsWithSavedWheelsAndVinylsAndAReceivedCopyShowsThem()
        {
            Load("menu");
            const string car = "CAR_0";
            // Every setting is stored under a key that starts with the car's name, and all are
            // written before GoSingle so the spawn can read them.
            ObscuredPrefs.SetInt(car + "NewCar", 1);
            ObscuredPrefs.SetInt(car + "FrontWheel", 1);
            ObscuredPrefs.SetFloat(car + "FrontRadius", 0.4f);
            ObscuredPrefs.SetFloat(car + "FrontSpacer", 0.05f);
            ObscuredPrefs.SetVector3(car + "FrontWheelColor", new Vector3(1, 0, 0));
            ObscuredPrefs.SetVector3(car + "BodyColor", new Vector3(0.2f, 0.4f, 0.6f));
            // Vinyls in slots 0 and 5, so the slot number runs past the two loaded.
            foreach (int slot in new[] { 0, 5 })
            {
                ObscuredPrefs.SetString(car + "VinylCategory" + slot, "logos");
                // Slot 0 gets index 1 and slot 5 gets index 2, the order the carData check below
                // expects.
                ObscuredPrefs.SetInt(car + "VinylIndex" + slot, slot == 0 ? 1 : 2);
                ObscuredPrefs.SetFloat(car + "VinylScale" + slot, 4);
                ObscuredPrefs.SetVector3(car + "VinylColor" + slot, new Vector3(0, 1, 0));
            }
            Type("click GoSingle", "wait 0.2");

            Car player = Find<Gameplay_UI>().car;
            Assert.Equal(car, player.name);
            Assert.Equal("Hatchback", player.Car_Model);
            AssertFrontWheels(player);
            // The rear axle keeps the factory rim 0 and radius 0.35.
            Assert.True(player.transform.Find("RL/Wheel").GetChild(0).gameObject.activeSelf);
            Assert.Equal(0.35f, player.RL.radius, 3);
            Assert.False(player.guns.activeSelf); // SetUpCar ran to its end
            // Only the two filled slots reach carData, in slot order, and each adds one child
            // under vinyls.
            Assert.Equal(new[] { 1, 2 }, player.carData.vinyls.Select(v => v.v_index));
            Assert.Equal(2, player.livery_canvas.transform.Find("vinyls").childCount);
            NoScriptErrors();

            // car_data as SendCarData sends it, applied by another car (colours go through
            // Encode, JsonUtility and Decode; the copy's own factory rim is 0, grey, radius 0.35).
            Car copy = ((GameObject)Object.Instantiate(Resources.Load("Cars/Roadster"))).GetComponent<Car>();
            copy.name = "Remote";
            copy.Driveble = false; // shown, not driven, like the garage car
            // The wait lets the new copy run some frames before the data is applied.
            Type("wait 0.1");
            // The car data is serialised with JsonUtility and passed as UTF-8 bytes, the form the
            // RPC takes.
            copy.Send_Car_Data_RPC(Encoding.UTF8.GetBytes(JsonUtility.ToJson(player.carData)));
            AssertFrontWheels(copy);
            Color body = copy.livery_canvas.transform.Find("color").GetComponent<Image>().color;
            Assert.Equal(0.2f, body.r, 3);
            Assert.Equal(0.4f, body.g, 3);
            Assert.Equal(0.6f, body.b, 3);
            // Comparing the sequences checks both the count and the order of the vinyl children.
            Assert.Equal(new[] { "Vinyl1", "Vinyl2" }, copy.livery_canvas.transform.Find("vinyls").Cast<Transform>().Select(v => v.name));
            NoScriptErrors();
        }

        [Fact]
        public void Driving_UpArrowRaisesSpeedAndGearAndDownArrowSlows()
        {
            Car car = EnterCity();
            Vector3 start = car.transform.position;
            Type("press UpArrow", "wait 3");
            string screen = Type("show");
            int speed = int.Parse(Shown(screen, "Speed"));
            Assert.InRange(speed, 40, 999);
            Assert.InRange(int.Parse(Shown(screen, "Gear")), 2, 5);
            // The car must move 15 to 200 units along +z, so this check relies on the spawn
            // heading facing +z.
            Assert.InRange(car.transform.position.z - start.z, 15, 200);
            // The camera staying within 15 units shows that it followed the car.
            Assert.InRange(Vector3.Distance(Camera.main.transform.position, car.transform.position), 0, 15);

            Type("release UpArrow", "press DownArrow", "wait 1");
            // Braking must remove at least 20: if the first phase reached 60, at most 40 may
            // remain.
            Assert.InRange(int.Parse(Shown(Type("show"), "Speed")), 0, speed - 20);
            NoScriptErrors();
        }

        // On a phone the on-screen controls drive the car (the arrows panel, or the tilt panel in accelerometer mode),
        // ShiftUp reaches the top gear; photo mode takes touches: a held finger lifts the camera, a drag turns it, a pinch nears it.
        [Fact]
        public void OnScreenControls_OnAPhone_DriveTheCarAndPhotoModeTakesTouches()
        {
            // The variable makes the game run as on Android, and the finally block clears it so
            // later tests don't inherit it.
            System.Environment.SetEnvironmentVariable("GAME_PLATFORM", "Android");
            try
            {
                Car car = EnterCity();
                Gameplay_UI ui = Find<Gameplay_UI>();
                Assert.True(ui.arrowsModeControlsUI.activeSelf && !ui.accelerometerModeControlsUI.activeSelf);
                Type("click AccelerometerMode");
                Assert.True(!ui.arrowsModeControlsUI.activeSelf && ui.accelerometerModeControlsUI.activeSelf);
                // The second click toggles the mode back before the Gas slider is set.
                Type("click AccelerometerMode", "slide Gas 1", "wait 3");
                int speed = int.Parse(Shown(Type("show"), "Speed"));
                Assert.InRange(speed, 30, 999);
                Type("slide Gas 0", "slide Brake 1", "wait 1");
                Assert.InRange(int.Parse(Shown(Type("show"), "Speed")), 0, speed - 20);
                Type("slide Brake 0", "click ManualGearbox");
                for (int i = 0; i < 6; i++)
                    Type("click ShiftUp", "wait 0.5");
                // Six clicks, each given 0.5 s, must leave gear equal to gears.Length.
                Assert.Equal(car.gears.Length, car.gear);

                Transform cam = Camera.main.transform;
                Type("click PhotoMode");
                Vector3 start = cam.position;
                Type("touch 960 900", "wait 0.5");
                // A finger held still for 0.5 s must lift the camera by 1 to 2 units.
                Assert.InRange(cam.position.y - start.y, 1, 2);
                float yaw = cam.eulerAngles.y;
                // The finger moves 100 px to the right, then a touch with no points lifts it.
                Type("touch 1060 900", "wait 0.2", "touch");
                // Adding 360 before the modulo keeps the turn positive across 0: a yaw of 2 before
                // and 355 after gives (2 - 355 + 360) % 360 = 7, inside 6..10, so a rightward drag
                // lowers yaw.
                Assert.InRange((yaw - cam.eulerAngles.y + 360) % 360, 6, 10);
                start = cam.position;
                Vector3 forward = cam.forward;
                // Two fingers 300 px apart spread to 500 px, and the camera must move 1 to 2 units
                // along the forward it had before.
                Type("touch 800 500 1100 500", "wait 0.1", "touch 700 500 1200 500", "wait 0.1", "touch");
                Assert.InRange(Vector3.Dot(cam.position - start, forward), 1, 2);
                NoScriptErrors();
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            }
        }

        [Fact]
        public void DriftScore_DriftModeScoresSlidesAndPaysATenthToTheBank()
        {
            ObscuredPrefs.SetString("CAR_0", "Roadster");
            ObscuredPrefs.SetVector3("car_pos", new Vector3(0, 0.5f, -100)); // clear of the traffic loop
            Car car = EnterCity();
            Type("click DriftMode");
            // Drift mode is saved as a pref as well as set on the car.
            Assert.Equal(1, ObscuredPrefs.GetInt("DriftMode"));
            Assert.True(car.drift_mode_active);

            // Flick the wheel from side to side at speed.
            Type("press UpArrow", "wait 3");
            for (int i = 0; i < 4; i++)
            {
                string key = i % 2 == 0 ? "RightArrow" : "LeftArrow";
                Type("press " + key, "wait 0.75", "release " + key);
            }
            string screen = Type("show");
            Assert.Equal("X2", Shown(screen, "DriftCombo"));
            Assert.InRange(int.Parse(Shown(screen, "DriftPoints")), 10, 1000);
            // Nothing is banked while the run is still going, which also pins Bank at 0 for the
            // later check.
            Assert.Equal(0, ObscuredPrefs.GetInt("Bank"));

            // Once the slide stops, the run is banked after the 4 s grace.
            Type("release UpArrow", "press DownArrow");
            // Polls at most 16 times 0.5 s, 8 s in all, and stops as soon as a total is saved.
            for (int i = 0; i < 16 && ObscuredPrefs.GetInt("TotalDriftScore") == 0; i++)
                Type("wait 0.5");
            int total = ObscuredPrefs.GetInt("TotalDriftScore");
            Assert.InRange(total, 10, 1000);
            // Integer division pays a tenth rounded down: a total of 357 gives 35.
            Assert.Equal(total / 10, ObscuredPrefs.GetInt("Bank"));
            NoScriptErrors();
        }

        [Fact]
        public void DriftCombo_RisesOncePerSideChangeAbove25Degrees_CapsAt50_AndPaysAfterTheGrace()
        {
            Car car = EnterCity();
            Gameplay_UI ui = Find<Gameplay_UI>();
            // Builds one scoring frame by hand (angle, drifting flag, then one DriftScore call),
            // so the combo can be stepped without physics.
            void Step(float angle)
            {
                car.drift_angle = angle;
                ui.drifting = true;
                ui.DriftScore();
            }

            Step(30);
            Assert.Equal(1, ui.drift_combo);
            Step(-30);
            Assert.Equal(2, ui.drift_combo);
            // A larger angle on the same side adds nothing.
            Step(-40);
            Assert.Equal(2, ui.drift_combo);
            Step(10);
            Step(-30); // same side as the last angle over 25
            Assert.Equal(2, ui.drift_combo);
            Step(30);
            Assert.Equal(3, ui.drift_combo);
            // The side changes go on past the cap, with angle 0 between them that does not reset
            // the side: sixty more changes would take 3 to 63, so the combo must be held at 50.
            for (int i = 0; i < 60; i++)
            {
                Step(i % 2 == 0 ? -30 : 30);
                Step(0);
            }
            Assert.Equal(50, ui.drift_combo);
            float before = ui.drift_score;
            Step(0);
            // One scoring call at the cap with angle 0 adds 6.5 points.
            Assert.Equal(6.5f, ui.drift_score - before, 3);
            ui.drifting = false;

            // The pay is worked out before the grace, as a tenth of the score so far, rounded
            // down.
            int pay = (int)(ui.drift_score / 10);
            // 3.9 s is still inside the 4 s grace and 0.2 s more ends it; at the pay-out the combo
            // goes back to 1 and the score to 0.
            Type("wait 3.9");
            Assert.Equal(0, ObscuredPrefs.GetInt("Bank"));
            Type("wait 0.2");
            Assert.Equal(pay, ObscuredPrefs.GetInt("Bank"));
            Assert.Equal(1, ui.drift_combo);
            Assert.Equal(0, ui.drift_score);
            NoScriptErrors();
        }
    }
}

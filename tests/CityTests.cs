using System;
using System.Linq;
using CarTraficSystem;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Opens the open_city scene with a car, as the menu leaves the saved game; clears the settings a test sets.</summary>
    public abstract class CityTest : GameTest, IDisposable
    {
        void IDisposable.Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_ONLINE", null);
            Environment.SetEnvironmentVariable("GAME_SECOND_PLAYER", null);
            Environment.SetEnvironmentVariable("GAME_PLATFORM", null);
            Dispose();
        }

        /// <summary>The menu's first car in CAR_0 (as Menu.Start puts it), optionally a saved car position; returns the spawned car.</summary>
        protected Car OpenCity(Vector3? savedPosition = null)
        {
            ObscuredPrefs.SetString("CAR_0", Prefabs.CarNames[0]);
            if (savedPosition != null)
                ObscuredPrefs.SetVector3("car_pos", savedPosition.Value);
            Load("open_city");
            return Find<Gameplay_UI>().car;
        }

        /// <summary>Joins the local room (GAME_ONLINE=1; cleared after the test).</summary>
        protected static void GoOnline()
        {
            Environment.SetEnvironmentVariable("GAME_ONLINE", "1");
            PhotonNetwork.ConnectUsingSettings();
        }

        protected static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

        protected static float Flat(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, 0, a.z - b.z).magnitude;
    }

    public class CityTests : CityTest
    {
        // The Pathfinder around the camera spawns a pooled car on each path point; each drives to the point it connects to.
        [Fact]
        public void Traffic_CarsSpawnAtPathPointsAndDrive()
        {
            OpenCity();
            PathPoint[] points = Find<Path>().PathPoints;
            TrafficCar[] cars = All<TrafficCar>();
            Assert.Equal(points.Length, cars.Length);
            var start = cars.ToDictionary(c => c, c => c.transform.position);
            foreach (TrafficCar car in cars)
            {
                PathPoint at = points.Single(p => Flat(p.Position, car.transform.position) < 1);
                Assert.Same(at.ConnectedPoints[0].transform, car.TargetTransform);
            }
            // Each body takes its random colour in the standard colour property.
            Assert.All(cars, c => Assert.NotEqual(Color.white, ((MeshRenderer)Build.Get(c, "vehicalMeshRenderer")).materials[0].color));
            Type("wait 1.5");
            foreach (TrafficCar car in cars)
                Assert.True(Flat(car.transform.position, car.TargetTransform.position) < Flat(start[car], car.TargetTransform.position) - 1);
            NoScriptErrors();
        }

        // Over the cap (10), cars out of sight go back to the pool; later spawns reuse them instead of growing it.
        [Fact]
        public void Traffic_OverCapReturnsUnseenCarsToPoolAndReusesThem()
        {
            OpenCity();
            Type("wait 0.2");
            TrafficController traffic = Find<TrafficController>();
            Transform pool = (Transform)Build.Get(Find<TrafficCarsPool>(), "pooledObjectsParentTransform");
            PathPoint[] points = Find<Path>().PathPoints;
            // Points 0 and 6 (behind the camera) allow spawning while unseen, as when the Pathfinder finds them.
            for (int i = 0; i < 8 && pool.GetComponentsInChildren<TrafficCar>(true).Length < 11; i++)
                traffic.InstantiateCarInPoint(points[i % 2 * 6]);
            TrafficCar[] made = pool.GetComponentsInChildren<TrafficCar>(true);
            Assert.Equal(11, made.Length);
            Assert.All(made, c => Assert.Equal(c.VisibleChecker.Visible, c.gameObject.activeSelf));
            Assert.InRange(All<TrafficCar>().Length, 1, 8);
            traffic.InstantiateCarInPoint(points[6]);
            Assert.Equal(11, pool.GetComponentsInChildren<TrafficCar>(true).Length);
            NoScriptErrors();
        }

        // DestroyPool removes the pooled cars whole, also an active one moved out of the pool's root.
        [Fact]
        public void TrafficPool_DestroyPoolRemovesCarsOutsideItsRoot()
        {
            OpenCity();
            GameObject moved = All<TrafficCar>()[0].gameObject;
            moved.transform.SetParent(null);
            Find<TrafficCarsPool>().DestroyPool();
            Type("wait 0.05");
            Assert.True(moved == null);
            Assert.Empty(All<TrafficCarWheel>());
            NoScriptErrors();
        }

        // Off (as a race starts it): the paths close and unseen cars go back; on again: unseen points get cars again.
        [Fact]
        public void Traffic_ToggleOffReturnsUnseenCarsAndOnRespawnsAtPoints()
        {
            OpenCity();
            Type("wait 1");
            TrafficController traffic = Find<TrafficController>();
            PathPoint[] points = Find<Path>().PathPoints;
            GameObject paths = points[0].transform.parent.parent.gameObject;
            TrafficCar[] before = All<TrafficCar>();
            traffic.ToggleTraffic(false);
            Assert.False(paths.activeInHierarchy);
            Assert.Contains(before, c => !c.gameObject.activeSelf);
            Assert.All(before, c => Assert.Equal(c.VisibleChecker.Visible, c.gameObject.activeSelf));
            TrafficCar[] kept = All<TrafficCar>();
            Type("wait 0.1");
            traffic.ToggleTraffic(true);
            Type("wait 0.1");
            Assert.True(paths.activeInHierarchy);
            TrafficCar[] fresh = All<TrafficCar>().Except(kept).ToArray();
            Assert.NotEmpty(fresh);
            Assert.All(fresh, c => Assert.Contains(points, p => Flat(p.Position, c.transform.position) < 0.5f));
            NoScriptErrors();
        }

        // A player car in the zone ahead makes a traffic car brake; one beside it, seen by a sensor, makes it beep and swerve away.
        [Fact]
        public void Traffic_BrakesForCarAheadAndDodgesCarBeside()
        {
            Car player = OpenCity();
            Type("wait 0.5");
            TrafficCar traffic = All<TrafficCar>()[0];
            WheelCollider wheel = ((TrafficCarWheel)Build.Get(traffic, "rfWheel")).Wheel;
            Place(player, traffic, new Vector3(0, 0, 5.5f));
            Assert.Equal(3000, wheel.brakeTorque);
            Assert.Equal(0, wheel.motorTorque);
            Place(player, traffic, new Vector3(3.5f, 0, 4.5f));
            Assert.Equal(0, wheel.brakeTorque);
            Assert.Equal(1400, wheel.motorTorque);
            Assert.True(wheel.steerAngle < -1);
            Assert.True(((AudioSource)Build.Get(traffic, "beepAudioSource")).isPlaying);
            NoScriptErrors();
        }

        static void Place(Car player, TrafficCar traffic, Vector3 local)
        {
            Transform t = traffic.transform;
            player.transform.position = t.TransformPoint(local);
            player.transform.rotation = t.rotation;
            player.GetComponent<Rigidbody>().velocity = Vector3.zero;
            Type("wait 0.05");
        }

        // Flying cars appear around the player at 10-40 high, their visuals detached, and fly on at that height.
        [Fact]
        public void SkyTraffic_FlyingCarsSpawnAroundPlayerAndFly()
        {
            Car player = OpenCity();
            SkyCar[] sky = All<SkyCar>();
            Assert.Equal(4, sky.Length);
            var start = sky.ToDictionary(s => s, s => s.transform.position);
            foreach (SkyCar s in sky)
            {
                Assert.InRange(s.transform.position.y, 10, 40);
                Assert.True(Flat(s.transform.position, player.transform.position) < 175);
                Assert.Null(s.visual.parent);
            }
            Type("wait 0.2");
            int straight = 0;
            foreach (SkyCar s in sky)
            {
                Vector3 moved = s.transform.position - start[s];
                Assert.Equal(s.height, s.transform.position.y, 3);
                Assert.True(moved.magnitude > 0.5f);
                if (moved.y == 0 && Vector3.Angle(moved, s.transform.forward) < 1)
                    straight++;
                Assert.True(Vector3.Distance(s.visual.position, s.transform.position) < 10);
            }
            Assert.True(straight > 0);
            NoScriptErrors();
        }

        // Cars left far behind are brought back ahead of the player within ±50 sideways, at a new height.
        [Fact]
        public void SkyTraffic_CarsLeftBehindAreMovedAheadOfPlayer()
        {
            Car player = OpenCity();
            player.transform.position += new Vector3(0, 0, 1000);
            Type("wait 0.05");
            Transform p = player.transform;
            foreach (SkyCar s in All<SkyCar>())
            {
                Vector3 off = s.transform.position - p.position;
                Assert.InRange(Vector3.Dot(off, p.forward), 95, 110);
                Assert.InRange(Vector3.Dot(off, p.right), -53, 53);
                Assert.InRange(s.transform.position.y, 10, 40);
            }
            NoScriptErrors();
        }

        // Photo mode hides the HUD and frees the camera: W flies forward, B brings it back, Escape leaves.
        [Fact]
        public void PhotoMode_FreeCameraMovesRestoresAndExits()
        {
            Car car = OpenCity();
            Transform cam = Camera.main.transform;
            Type("click PhotoMode");
            string screen = Type("show");
            Assert.Contains("PhotoModeLabel: PHOTO MODE", screen);
            Assert.DoesNotContain("Speed:", screen);
            Assert.False(car.Driveble);
            Vector3 start = cam.position, forward = cam.forward;
            Type("press W", "wait 0.5", "release W");
            Assert.InRange(Vector3.Dot(cam.position - start, forward), 3, 7);
            Type("press B", "release B");
            Assert.True(Vector3.Distance(start, cam.position) < 0.01f);
            Type("press Escape", "release Escape");
            screen = Type("show");
            Assert.Contains("Speed:", screen);
            Assert.DoesNotContain("PHOTO MODE", screen);
            Assert.True(car.Driveble);
            Assert.True(Find<CAM>().enabled);
            NoScriptErrors();
        }

        // LeftShift flies five times as fast, Q rises, E sinks to the ground, the mouse turns the view; the exit button gives the camera back to CAM.
        [Fact]
        public void PhotoMode_ShiftBoostsQRisesMouseTurnsAndExitButtonRestores()
        {
            OpenCity();
            Transform cam = Camera.main.transform;
            Type("click PhotoMode");
            Vector3 start = cam.position;
            Type("press D", "wait 0.2", "release D");
            float slow = Vector3.Distance(start, cam.position);
            start = cam.position;
            Type("press LeftShift", "press D", "wait 0.2", "release D", "release LeftShift");
            Assert.InRange(Vector3.Distance(start, cam.position) / slow, 3, 6);
            start = cam.position;
            Type("press Q", "wait 0.2", "release Q");
            Assert.True(cam.position.y - start.y > 1);
            float yaw = cam.eulerAngles.y;
            Type("axis Mouse X 1", "wait 0.1", "axis Mouse X 0");
            Assert.InRange((cam.eulerAngles.y - yaw + 360) % 360, 5, 30);
            Type("press E", "wait 3", "release E"); // down, but not through the ground
            Assert.InRange(cam.position.y, 0, 1);
            Type("click ExitPhotoMode", "wait 0.1");
            Assert.True(Find<CAM>().enabled);
            Assert.Contains("Speed:", Type("show"));
            NoScriptErrors();
        }

        // Pause shows the bank and hides the HUD, Continue resumes, Escape pauses again, BackToMenu loads the menu.
        [Fact]
        public void Pause_ShowsBankContinuesAndGoesBackToMenu()
        {
            ObscuredPrefs.SetInt("Bank", 12345);
            OpenCity();
            Type("click Pause");
            string screen = Type("show");
            Assert.Contains("PauseTitle: PAUSED", screen);
            Assert.Contains("Bank: 12,345 C", screen);
            Assert.DoesNotContain("Speed:", screen);
            Type("click Continue");
            screen = Type("show");
            Assert.DoesNotContain("PAUSED", screen);
            Assert.Contains("Speed:", screen);
            Type("press Escape", "release Escape");
            Assert.Contains("PAUSED", Type("show"));
            Type("click BackToMenu", "wait 0.3");
            Assert.Equal("menu", Application.loadedLevelName);
            Assert.NotNull(Find<Menu>());
            Assert.Null(Find<Gameplay_UI>());
            NoScriptErrors();
        }

        // Sent to the background, the car's place is saved; ReloadScene and Restart spawn it there; ResetCar sends it to a spawn and forgets the place and heading.
        [Fact]
        public void CarPosition_SavedOnBackgroundUsedAtNextSpawnClearedByReset()
        {
            Car car = OpenCity();
            Type("press UpArrow", "wait 1", "release UpArrow", "wait 0.5", "background", "foreground");
            Vector3 saved = car.transform.position;
            Assert.True(Flat(saved, ObscuredPrefs.GetVector3("car_pos")) < 0.01f);
            Assert.True(Flat(saved, Find<Gameplay_UI>().spawns.GetChild(Find<Gameplay_UI>().player_spawn).position) > 2);
            Type("click Pause", "click ReloadScene", "wait 0.3");
            Assert.NotSame(car, Find<Gameplay_UI>().car);
            Assert.True(Flat(saved, Find<Gameplay_UI>().car.transform.position) < 0.1f);
            Type("click Pause", "click Restart", "wait 0.1");
            Gameplay_UI ui = Find<Gameplay_UI>();
            Assert.True(Flat(saved, ui.car.transform.position) < 0.1f);
            Type("click ResetCar");
            Assert.False(ObscuredPrefs.HasKey("car_pos") || ObscuredPrefs.HasKey("car_rot"));
            Assert.True(Flat(ui.spawns.GetChild(ui.player_spawn).position, ui.car.transform.position) < 0.1f);
            NoScriptErrors();
        }

        // Online the car spawns at a spawn point, not at a saved place, and going to the background saves nothing.
        [Fact]
        public void CarPosition_OnlineSpawnsAtSpawnPointAndSavesNothing()
        {
            GoOnline();
            Vector3 saved = new Vector3(50, 0, 50);
            Car car = OpenCity(saved);
            Gameplay_UI ui = Find<Gameplay_UI>();
            Assert.True(Flat(ui.spawns.GetChild(ui.player_spawn).position, car.transform.position) < 0.1f);
            Type("background", "foreground");
            Assert.Equal(saved, ObscuredPrefs.GetVector3("car_pos"));
            NoScriptErrors();
        }
    }
}

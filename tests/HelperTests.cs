using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CarTraficSystem;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Scene helpers. GizmoPathVizualizer has no test: it only draws editor gizmos, which the stand-in drops.
    public class HelperTests : CityTest
    {
        // CustomSky keeps over the camera at its own height; FPS_Controller walks the free body with the Vertical axis and turns it with the mouse.
        [Fact]
        public void SkyAndFpsPlayer_SkyFollowsCameraAndBodyWalksAndTurns()
        {
            Car car = OpenCity();
            car.transform.position += new Vector3(40, 0, 40);
            Type("wait 0.05");
            Transform sky = Find<CustomSky>().transform, cam = Camera.main.transform;
            Assert.Equal(new Vector3(cam.position.x, 500, cam.position.z), sky.position);
            Transform body = Find<FPS_Controller>().transform;
            Vector3 start = body.position, forward = body.forward;
            Type("axis Vertical 1", "wait 1", "axis Vertical 0");
            Assert.InRange(Vector3.Dot(body.position - start, forward), 0.2f, 1);
            float yaw = body.eulerAngles.y;
            Type("axis Mouse X 5", "wait 0.2", "axis Mouse X 0");
            Assert.InRange((body.eulerAngles.y - yaw + 360) % 360, 4, 6);
            // With the body turned a quarter, the mouse's Y pitches the head up, without roll.
            Type("axis Mouse X 90", "wait 0.2", "axis Mouse X 0", "axis Mouse Y 1", "wait 0.2", "axis Mouse Y 0");
            Transform head = Find<FPS_Controller>().cam;
            Assert.InRange(head.localEulerAngles.x, 345, 355);
            Assert.InRange((head.localEulerAngles.z + 180) % 360, 179.99f, 180.01f);
            NoScriptErrors();
        }

        // EnableTimer on the engine popup hides its EngineNO button when the popup opens and shows it 2 s (wall clock) later.
        [Fact]
        public void EnableTimer_ShowsEngineNoTwoSecondsAfterPopupOpens()
        {
            OpenCity();
            Find<Gameplay_UI>().ShowEnginePopup();
            var clock = Stopwatch.StartNew();
            Type("wait 0.05");
            Assert.Contains("EnginePopupTitle", Type("show"));
            Assert.DoesNotContain(All<Button>(), b => b.name == "EngineNO");
            while (!All<Button>().Any(b => b.name == "EngineNO") && clock.ElapsedMilliseconds < 5000)
                Type("wait 0.05");
            Assert.InRange(clock.ElapsedMilliseconds, 1900, 4000);
            Type("click EngineNO");
            Assert.DoesNotContain("EnginePopupTitle", Type("show"));
            NoScriptErrors();
        }

        // Mesh_Combine merges the lamps into CityProps at their world places and hides them; Mesh_Info lets a rigid part go once its hinge is gone.
        [Fact]
        public void MeshCombineAndMeshInfo_PropsMergedAndLooseRigidPartFallsOff()
        {
            Car car = OpenCity();
            GameObject props = All<Mesh_Combine>().Single().gameObject;
            Assert.All(props.transform.Cast<Transform>(), lamp => Assert.False(lamp.gameObject.activeSelf));
            Vector3[] merged = props.GetComponent<MeshFilter>().mesh.vertices;
            Assert.Equal(new[] { new Vector3(-12, 0, 30), new Vector3(-12, 4, 30), new Vector3(12, 0, 30), new Vector3(12, 4, 30) }, merged);
            Transform spoiler = car.customize_parts.First(p => p.name == "Spoiler");
            spoiler.gameObject.AddComponent<Rigidbody>();
            HingeJoint hinge = spoiler.gameObject.AddComponent<HingeJoint>();
            spoiler.gameObject.AddComponent<Mesh_Info>();
            Type("wait 0.1");
            Assert.Same(car.Model, spoiler.parent);
            UnityEngine.Object.Destroy(hinge);
            Type("wait 0.1");
            Assert.Null(spoiler.parent);
            NoScriptErrors();
        }

        // Props merged under a root away from the origin, turned and scaled, are drawn where they stood.
        [Fact]
        public void MeshCombine_MovedTurnedScaledRootDrawsPropsWhereTheyStood()
        {
            GameObject props = Build.Obj("Props", null, typeof(MeshFilter), typeof(MeshRenderer));
            props.transform.position = new Vector3(10, 2, -5);
            props.transform.rotation = Quaternion.Euler(0, 90, 0);
            props.transform.localScale = new Vector3(2, 2, 2);
            GameObject lamp = Build.Obj("Lamp", props.transform, typeof(MeshFilter), typeof(MeshRenderer));
            lamp.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0, 4, 0) } };
            lamp.transform.position = new Vector3(20, 0, 30);
            Vector3[] stood = { lamp.transform.TransformPoint(Vector3.zero), lamp.transform.TransformPoint(new Vector3(0, 4, 0)) };
            props.AddComponent<Mesh_Combine>();
            Vector3[] drawn = props.GetComponent<MeshFilter>().mesh.vertices.Select(props.transform.TransformPoint).ToArray();
            Assert.Equal(2, drawn.Length);
            for (int i = 0; i < 2; i++)
                Assert.True(Vector3.Distance(stood[i], drawn[i]) < 0.001f);
            NoScriptErrors();
        }

        // In the editor Car_List rebuilds its list from Resources "Cars", cheapest first, with the prefabs' icons.
        // Car.SetUpMod builds a mod car's body from Mod_Manager: the mod's model and parts, its wheel offsets, part prices.
        [Fact]
        public void CarListAndModManager_EditorListFromResourcesAndModCarBuiltFromMod()
        {
            Environment.SetEnvironmentVariable("GAME_PLATFORM", "WindowsEditor");
            Car car = OpenCity();
            Car_List list = Find<Car_List>();
            Assert.Equal(Prefabs.CarNames, list.cars);
            Assert.Equal(Prefabs.CarNames.Select(n => n + "_icon"), list.cars_icons.Select(i => i.name));
            Car mod = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Cars/" + Prefabs.CarNames[0]), new Vector3(40, 0, 40), Quaternion.identity)).GetComponent<Car>();
            // As Gameplay_UI.SpawnCar would hand it over (its mod branch spawns nothing; see the report).
            mod.MOD_CAR = true;
            mod.mod_index = 0;
            mod.game_manager = Find<Gameplay_UI>();
            Type("wait 0.05");
            Assert.Equal(new[] { "Front Bumper", "Spoiler" }, mod.customize_parts.Select(p => p.name));
            Assert.All(mod.customize_parts, p => Assert.Same(mod.Model, p.parent));
            Assert.All(mod.customize_parts, p => Assert.Equal(mod.price / 5 / 2, p.GetComponent<Part_Info>().price));
            Assert.NotNull(mod.Model.Find("Body"));
            Assert.Equal(car.transform.Find("FL").localPosition.z + 0.1f, mod.transform.Find("FL").localPosition.z, 4);
            Assert.Equal(car.transform.Find("RR").localPosition.z - 0.1f, mod.transform.Find("RR").localPosition.z, 4);
            NoScriptErrors();
        }

        // ConcreteCameraVisibleChecker prints CameraExtensions.IsObjectVisible for path point 0: seen from a car behind it, not from the spawn.
        [Fact]
        public void CameraVisibility_CheckerPrintsWhetherPointIsInView()
        {
            OpenCity(new Vector3(-120, 0, -150));
            All<PathPoint>().First(p => p.name == "PathPoint0").GetComponent<ConcreteCameraVisibleChecker>().enabled = true;
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Type("wait 0.05");
                string seen = printed.ToString();
                printed.GetStringBuilder().Clear();
                Type("click ResetCar", "wait 0.05");
                Assert.Contains("True", seen);
                Assert.DoesNotContain("False", seen);
                Assert.Contains("False", printed.ToString());
                Assert.EndsWith("False" + Environment.NewLine, printed.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
            NoScriptErrors();
        }

        // NOSIndicator fills with the nitrous left (shown only with nitrous fitted); IgnoreUiRaycastWhenInactive lets only shown map markers take clicks.
        [Fact]
        public void NosIndicatorAndMarkerFilter_FillFollowsNitrousAndOnlyShownMarkersClick()
        {
            ObscuredPrefs.SetInt("CAR_0NOS_Power", 50);
            Car car = OpenCity();
            Image fill = Program.Find<Image>("NOSFill");
            Assert.Equal(1, fill.fillAmount);
            Type("press UpArrow", "press X", "wait 0.5", "release X", "release UpArrow");
            Assert.InRange(fill.fillAmount, 0.5f, 0.95f);
            Assert.Equal(car.NOS_Amount / car.Max_NOS_Amount, fill.fillAmount, 2);
            var filters = Find<Gameplay_UI>().map_events.GetComponentsInChildren<IgnoreUiRaycastWhenInactive>(true);
            Assert.DoesNotContain(filters, f => f.IsRaycastLocationValid(Vector2.zero, null));
            Type("click OpenMap");
            Assert.False(filters[0].IsRaycastLocationValid(Vector2.zero, null));
            Assert.Contains(filters, f => f.IsRaycastLocationValid(Vector2.zero, null));
            Assert.All(filters, f => Assert.Equal(f.gameObject.activeInHierarchy, f.IsRaycastLocationValid(Vector2.zero, null)));
            NoScriptErrors();
        }

        // The race intro takes the camera onto the rig and hides the HUD for the clip's 2 s, then gives both back.
        [Fact]
        public void SinematicCamera_IntroTakesCameraThenGivesItBack()
        {
            OpenCity();
            SinematicCameraController rig = Find<SinematicCameraController>();
            Transform cam = Camera.main.transform;
            rig.StartAnimation(0, new Vector3(10, 5, 10), Quaternion.identity);
            Type("wait 0.1");
            Assert.Same(rig.transform, cam.parent);
            Assert.Equal(new Vector3(10, 5, 10), rig.transform.position);
            Assert.False(Find<CAM>().enabled);
            Assert.DoesNotContain("Speed:", Type("show"));
            Type("wait 2");
            Assert.Null(cam.parent);
            Assert.True(Find<CAM>().enabled);
            Assert.Contains("Speed:", Type("show"));
            NoScriptErrors();
        }

        // Extensions: seconds as "[D day ][H hours ]MM:SS", whole seconds of a date, months to a birthday month.
        [Fact]
        public void Extensions_FormatSecondsAndCountMonths()
        {
            Assert.Equal("00:05", 5.IntSeconndsToTimeString());
            Assert.Equal("1 hours 02:05", 3725.IntSeconndsToTimeString());
            Assert.Equal("1 day 10:30", (86400 + 630).IntSeconndsToTimeString());
            Assert.Equal(86400 + 61, new DateTime(1, 1, 2, 0, 1, 1, 900).TimeInSeconds());
            Assert.Equal(3, new DateTime(2020, 11, 5).DateTimeMonth(new DateTime(1990, 2, 1)));
            Assert.Equal(0, new DateTime(2020, 2, 5).DateTimeMonth(new DateTime(1990, 2, 1)));
        }
    }
}

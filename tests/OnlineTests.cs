using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OnlineTests : CityTest
    {
        Car OpenRoom(string playerName, bool secondPlayer = false)
        {
            System.Environment.SetEnvironmentVariable("GAME_SECOND_PLAYER", secondPlayer ? "1" : null);
            GoOnline();
            ObscuredPrefs.SetString("PlayerName", playerName);
            return OpenCity();
        }

        /// <summary>The second player's copy of the car, made by the stand-in room as he joins.</summary>
        static Car Copy() => All<Car>().Single(c => !c.photonView.IsMine);

        static string[] ChatLines() => Program.Find<Text>("ChatLog").text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);

        // In a room the chat greets the player, sends the typed line and clears the field; HideChat folds it away.
        [Fact]
        public void Chat_JoinMessageSendAndHide()
        {
            OpenRoom("Ann");
            Assert.Contains("ChatLog: Ann has joined!", Type("show"));
            Type("type ChatInput hello there", "click Send");
            string screen = Type("show");
            Assert.Contains("Ann has joined!\nAnn: hello there\n", screen);
            Assert.Contains("ChatInput: []", screen);
            Type("click HideChat");
            screen = Type("show");
            Assert.DoesNotContain("ChatLog", screen);
            Assert.DoesNotContain("ChatInput", screen);
            Type("click HideChat");
            Assert.Contains("ChatLog: Ann has joined!", Type("show"));
            NoScriptErrors();
        }

        // A line over 70 characters (name included) is dropped; Return sends too; the log keeps the newest 7 lines.
        [Fact]
        public void Chat_DropsLinesOver70AndKeepsNewestLines()
        {
            OpenRoom("Ann");
            string fits = "Ann: " + new string('a', 65), over = "Ann: " + new string('b', 66);
            Type("type ChatInput " + fits.Substring(5), "click Send", "type ChatInput " + over.Substring(5), "click Send");
            Assert.Equal(new[] { "Ann has joined!", fits }, ChatLines());
            Type("type ChatInput by return", "press Return", "wait 0.05", "release Return");
            Assert.Equal("Ann: by return", ChatLines().Last());
            for (int i = 1; i <= 5; i++)
                Type("type ChatInput m" + i, "click Send");
            Assert.Equal(new[] { fits, "Ann: by return", "Ann: m1", "Ann: m2", "Ann: m3", "Ann: m4", "Ann: m5" }, ChatLines());
            NoScriptErrors();
        }

        // While the chat field has focus the car does not drive; leaving for the menu says goodbye and disconnects.
        [Fact]
        public void Chat_FocusStopsDrivingAndLeavingSaysGoodbye()
        {
            Car car = OpenRoom("Ann");
            InputField input = Program.Find<InputField>("ChatInput");
            input.ActivateInputField();
            Type("wait 0.05");
            Assert.False(car.Driveble);
            input.DeactivateInputField();
            Type("wait 0.05");
            Assert.True(car.Driveble);
            Type("click Pause", "click BackToMenu");
            Assert.Equal("Ann has left!", ChatLines().Last());
            Type("wait 0.3");
            Assert.False(PhotonNetwork.IsConnected);
            Assert.Equal("menu", Application.loadedLevelName);
            NoScriptErrors();
        }

        /// <summary>Another player's copy of a car: instantiated and handed to actor 2 before it starts, as the network makes it.</summary>
        static Car RemoteCopy(Vector3 position)
        {
            GameObject go = (GameObject)Object.Instantiate(Resources.Load("Cars/" + Prefabs.CarNames[0]), position, Quaternion.identity);
            go.GetComponent<PhotonView>().TransferOwnership(2);
            return go.GetComponent<Car>();
        }

        static object[] Write(Car owner)
        {
            var stream = new PhotonStream(true, null);
            owner.OnPhotonSerializeView(stream, new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, owner.photonView));
            return stream.ToArray();
        }

        static void Read(Car copy, object[] data)
        {
            copy.OnPhotonSerializeView(new PhotonStream(false, data), new PhotonMessageInfo(PhotonNetwork.LocalPlayer, PhotonNetwork.Time, copy.photonView));
        }

        // The joining second player's copy of the car is a kinematic NetPlayer that follows, shows the name and dies with it.
        [Fact]
        public void OnlineSync_SecondPlayersCopyFollowsOwnerShowsNameAndDies()
        {
            Car owner = OpenRoom("Ann", true);
            Type("wait 1");
            Car copy = Copy();
            Assert.Equal("NetPlayer", copy.tag);
            Assert.True(copy.GetComponent<Rigidbody>().isKinematic);
            Assert.Contains("Name: Ann", Type("show"));
            // The owner drives off about 20 m and turns about 60 degrees.
            Type("press UpArrow", "press LeftArrow", "wait 1", "release LeftArrow", "wait 1", "release UpArrow", "wait 1");
            Assert.True(Vector3.Distance(copy.transform.position, owner.transform.position) < 5);
            Assert.True(Vector3.Angle(copy.transform.forward, owner.transform.forward) < 2);
            owner.health = 0;
            Type("wait 0.3");
            Assert.True(copy.dead);
            Assert.True(copy.dead_fx.gameObject.activeSelf);
            NoScriptErrors();
        }

        // The six values go out as position, rotation, steer, front rpm, rear rpm, pitch and come back in that order;
        // a copy over 15 away snaps to the new place; past 40 from the camera it shows only its LOD, nearer its model.
        [Fact]
        public void Serialize_WriteReadOrderRoundTripsOntoRemoteCopy()
        {
            Car owner = OpenRoom("Ann");
            Car copy = RemoteCopy(owner.transform.position + new Vector3(0, 0, 10));
            Type("press UpArrow", "wait 0.5", "release UpArrow");
            owner.transform.rotation = Quaternion.Euler(0, 30, 0);
            owner.FL.steerAngle = 17;
            object[] data = Write(owner);
            Assert.Equal(6, data.Length);
            Assert.Equal(owner.transform.position, (Vector3)data[0]);
            Assert.Equal(owner.transform.rotation, (Quaternion)data[1]);
            Assert.Equal(new object[] { 17f, owner.FL.rpm, owner.RL.rpm, owner.RevEngineSound.pitch }, data.Skip(2));
            Assert.NotEqual(data[3], data[4]);
            Read(copy, data);
            Assert.Equal(17, copy.FL.steerAngle);
            Assert.Equal(17, copy.FR.steerAngle);
            Assert.Equal(data[3], Build.Get(copy, "front_rpm"));
            Assert.Equal(data[4], Build.Get(copy, "rear_rpm"));
            Type("wait 0.5");
            Assert.True(Vector3.Distance((Vector3)data[0], copy.transform.position) < 0.1f);
            Assert.InRange(copy.transform.eulerAngles.y, 29, 31);
            Assert.InRange(copy.RevEngineSound.pitch - (float)data[5], -0.02f, 0.02f);
            Assert.Equal(copy.RevEngineSound.pitch / 2, copy.RevEngineSound.volume, 3);
            Transform lod = copy.transform.Find("LOD");
            foreach (float z in new[] { 300f, 0f, 300f })
            {
                Vector3 place = new Vector3(0, 0.5f, z) + owner.transform.position;
                Read(copy, new object[] { place, Quaternion.identity, 0f, 0f, 0f, 0f });
                Type("wait 0.05");
                Assert.True(Vector3.Distance(place, copy.transform.position) < 0.01f);
                Assert.Equal(z == 0, copy.Model.gameObject.activeSelf);
                Assert.Equal(z != 0, lod.gameObject.activeSelf);
            }
            NoScriptErrors();
        }

        // The owner's saved looks (part and body colour) reach the second player's copy in the car data sent as he joins.
        [Fact]
        public void CarData_SecondPlayersCopyTakesOwnersLooks()
        {
            Load("menu");
            // What the garage saves for a wing spoiler and red paint.
            ObscuredPrefs.SetInt("CAR_0Spoiler", 2);
            ObscuredPrefs.SetVector3("CAR_0BodyColor", new Vector3(1, 0, 0));
            OpenRoom("Ann", true);
            Type("wait 1.1");
            Car copy = Copy();
            Transform spoiler = copy.customize_parts.First(p => p.name == "Spoiler");
            Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => spoiler.GetChild(i).gameObject.activeSelf));
            Assert.Equal(new Color(1, 0, 0), copy.livery_canvas.transform.Find("color").GetComponent<Image>().color);
            // The copy set up at its start draws the received look on that same livery; one each.
            Assert.Equal(2, All<Transform>().Count(t => t.name == "LiveryCanvas(Clone)"));
            NoScriptErrors();
        }

        // Guns are turned off by Car.SetUpCar and nothing sets deathmatch_race, so the test turns the car's guns on and
        // sets gun.shooting as a host would; bullets fly, hit the car ahead and lower its health, not the shooter's.
        // The shot crosses the world origin, and the hits in view still show their impact.
        [Fact]
        public void Guns_BulletsHitTargetCarAndLowerItsHealth()
        {
            Car shooter = OpenCity(new Vector3(0, 0, -10));
            Transform s = shooter.transform;
            // The target is set up as Gameplay_UI.SpawnBot sets a waiting race bot.
            Car target = ((GameObject)Object.Instantiate(Resources.Load("Cars/" + Prefabs.CarNames[1]), s.position + s.forward * 15, s.rotation)).GetComponent<Car>();
            target.AI = true;
            target.tag = "Bot";
            target.WaitMode = true;
            Type("wait 0.05");
            shooter.guns.SetActive(true);
            shooter.gun.shooting = true;
            Type("wait 0.7");
            Assert.InRange(target.health, 900, 980);
            Assert.Equal(0, (1000 - target.health) % 20);
            Assert.Equal(1000, shooter.health);
            Assert.Contains(All<Impact>(), i => i.GetComponent<AudioSource>().isPlaying);
            shooter.gun.shooting = false;
            Type("wait 0.5");
            Assert.Empty(All<Bullet>());
            NoScriptErrors();
        }

        // At zero health the car is wrecked once: dead, not drivable, burning, one blast; the HUD reads 0%.
        [Fact]
        public void Kill_AtZeroHealthWrecksCarOnce()
        {
            Car car = OpenCity();
            car.health = 0;
            Type("wait 0.1");
            Assert.True(car.dead);
            Assert.False(car.Driveble);
            Assert.True(car.dead_fx.gameObject.activeSelf);
            Assert.Contains("Health: 0%", Type("show"));
            Type("wait 0.3");
            Assert.Single(All<ParticleSystem>(), p => p.name == "BoomFx(Clone)");
            NoScriptErrors();
        }
    }
}

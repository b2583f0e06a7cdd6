/*
 * Tests of the launch scene: each test sets environment variables or saved preferences, loads
 * "launch", then checks what the scene wrote to the saved game or applied to the engine, the
 * camera and the audio. GameTest gives every test a fresh engine and an empty prefs file, so a
 * test that writes no prefs sees a first run. Time passes only through typed "wait" commands, so
 * the waits here set how far the launch scene has moved on when a check runs.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests
{
    /// <summary>The launch scene and the global manager it creates.</summary>
    public class LaunchTests : GameTest
    {
        /// <summary>
        /// Sets the variable only while the body runs and clears it in finally, so a failed
        /// assertion cannot leave it set for a later test.
        /// </summary>
        static void WithEnv(string name, string value, Action body)
        {
            Environment.SetEnvironmentVariable(name, value);
            try { body(); }
            finally { Environment.SetEnvironmentVariable(name, null); }
        }

        [Fact]
        public void Loading_ShowsGamepadAndLoadsGarageWithOneGlobalManager()
        {
            // The gamepad name comes from this variable; with it set, the scene reports a
            // connected controller.
            WithEnv("GAME_GAMEPAD", "Pad X", () =>
            {
                Load("launch");
                Assert.Contains("LoadingProgress: Loading...", Type("show"));
                Assert.Equal(1f, ObscuredPrefs.GetFloat("MasterVolume"));
                Type("wait 3");
                Assert.Contains("ControllerName: Pad X", Type("show"));
                Assert.True(Example.Program.Find<RectTransform>("ControllerConnection").anchoredPosition.y > 55);
                // After 17 s in all, launch has handed over to "menu"; loading launch again must
                // not add a second LevelManager beside the one it created the first time.
                Type("wait 14");
                Assert.Equal("menu", Application.loadedLevelName);
                Type("load launch", "wait 1");
                Assert.Single(UnityEngine.Object.FindObjectsOfType<LevelManager>());
                NoScriptErrors();
            });
        }

        [Fact]
        public void Steam_StoresPersonaNameAndWelcomes()
        {
            WithEnv("GAME_STEAM_NAME", "Kenta", () =>
            {
                Load("launch");
                Assert.Contains("LoadingProgress: WELCOME Kenta", Type("show"));
                Assert.Equal("Kenta", ObscuredPrefs.GetString("PlayerName"));
            });
        }

        [Fact]
        public void Controls_DefaultBindingsReachGarageCarAndGamepadRumbles()
        {
            WithEnv("GAME_GAMEPAD", "Pad X", () =>
            {
                Load("launch");
                Assert.Equal("UpArrow", ObscuredPrefs.GetString("KEY_gas"));
                // The rumble runs at 0.75 on the high-frequency motor and stops within one second
                // of engine time.
                Type("click RumbleGamepad");
                Assert.Equal(0.75f, Gamepad.current.highFrequencyMotorSpeed);
                Type("wait 1");
                Assert.Equal(0f, Gamepad.current.highFrequencyMotorSpeed);
                // Waits until a scene with a Car is loaded, so the keys checked below are the
                // defaults that launch wrote, as read back by the car.
                Type("wait 17");
                Car.Keys keys = Find<Car>().keys;
                Assert.Equal(KeyCode.UpArrow, keys.Gas1_Key);
                Assert.Equal(KeyCode.Space, keys.Handbrake1_Key);
                Assert.Equal(KeyCode.X, keys.Nitrous_Key);
                NoScriptErrors();
            });
        }

        [Fact]
        public void Controls_SavedNamesParsedWithAxisFlagsAndNotOverwritten()
        {
            // This flag marks the controls as already saved, so launch reads the KEY_ entries
            // instead of writing its defaults over them.
            ObscuredPrefs.SetInt("New_Controls_Keys0", 1);
            ObscuredPrefs.SetString("KEY_gas", "W");
            ObscuredPrefs.SetString("KEY_brake", "S");
            ObscuredPrefs.SetInt("KEY_brake_axis", 1);
            // A name of the form "Axis ..." on the right key sets the axis flag of both right and
            // left, while KEY_left's own "Q" is still saved.
            ObscuredPrefs.SetString("KEY_right", "Axis Horizontal");
            ObscuredPrefs.SetString("KEY_left", "Q");
            ObscuredPrefs.SetString("KEY_shift_up", "E");
            Load("launch");
            Car.Keys keys = Find<ControlsManager>().keys;
            Assert.Equal(KeyCode.W, keys.Gas1_Key);
            Assert.False(keys.Gas1_Axis);
            Assert.True(keys.Brake1_Axis);
            Assert.True(keys.Right1_Axis && keys.Left1_Axis);
            Assert.Equal(KeyCode.E, keys.Shift_Up_Key);
            // Unsaved names leave the key unbound; the defaults were not written over the player's.
            Assert.Equal(KeyCode.None, keys.Handbrake1_Key);
            Assert.Equal("W", ObscuredPrefs.GetString("KEY_gas"));
            NoScriptErrors();
        }

        [Fact]
        public void Quality_FirstRunDefaultsWrittenAndApplied()
        {
            // Render scale and volume start away from their defaults, so the assertions below
            // prove that launch wrote them back to 1.
            var asset = (UniversalRenderPipelineAsset)GraphicsSettings.renderPipelineAsset;
            asset.renderScale = 0.7f;
            AudioListener.volume = 0.3f;
            Load("launch");
            Assert.Equal(3, ObscuredPrefs.GetInt("QualitySettings"));
            Assert.Equal("Quality3", Find<Volume>().profile.name);
            Assert.Equal(AntialiasingMode.FastApproximateAntialiasing, Camera.main.GetUniversalAdditionalCameraData().antialiasing);
            Assert.Equal(1f, asset.renderScale);
            Assert.Equal(1f, AudioListener.volume);
            NoScriptErrors();
        }

        [Fact]
        public void Quality_SavedSettingsAppliedWithRenderScaleClamped()
        {
            // Both "New" flags mark the saved quality and volume as the player's own, so launch
            // applies them instead of first-run values.
            ObscuredPrefs.SetInt("NewQualitySettings", 1);
            ObscuredPrefs.SetInt("QualitySettings", 1);
            ObscuredPrefs.SetFloat("Resolution", 0.2f);
            ObscuredPrefs.SetInt("Antialias", 0);
            ObscuredPrefs.SetInt("NewVolume", 1);
            ObscuredPrefs.SetFloat("MasterVolume", 0.4f);
            Load("launch");
            Assert.Equal("Quality1", Find<Volume>().profile.name);
            Assert.Equal(AntialiasingMode.None, Camera.main.GetUniversalAdditionalCameraData().antialiasing);
            // The saved 0.2 is raised to 0.5, the lowest render scale that launch applies.
            Assert.Equal(0.5f, ((UniversalRenderPipelineAsset)GraphicsSettings.renderPipelineAsset).renderScale);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(0.4f, ObscuredPrefs.GetFloat("MasterVolume"));
        }

        [Fact]
        public void PlayerLevel_NewPlayerAtLevelOneGainsExp()
        {
            Load("launch");
            LevelManager lm = Find<LevelManager>();
            Assert.Equal(1, ObscuredPrefs.GetInt("PlayerLevel"));
            // The exp needed grows by 300 a level in these tests: 800 at level 1, 1100 at level 2,
            // 1400 at level 3.
            Assert.Equal(800, lm.max_exp);
            // 300 is short of 800, so the exp is stored and the level stays 1.
            lm.AddExp(300);
            Assert.Equal(300, ObscuredPrefs.GetInt("PlayerExp"));
            Assert.Equal(1, ObscuredPrefs.GetInt("PlayerLevel"));
        }

        [Fact]
        public void Level_ExpCarriesOverOneLevelAndLevelUpDropsExp()
        {
            ObscuredPrefs.SetInt("PlayerLevel", 2);
            ObscuredPrefs.SetInt("PlayerExp", 100);
            Load("launch");
            LevelManager lm = Find<LevelManager>();
            Assert.Equal(1100, lm.max_exp);
            // 100 + 2500 = 2600: one level (1100 needed), 1500 carried although level 3 needs 1400.
            lm.AddExp(2500);
            Assert.Equal(3, ObscuredPrefs.GetInt("PlayerLevel"));
            Assert.Equal(1500, ObscuredPrefs.GetInt("PlayerExp"));
            Assert.Equal(1400, lm.max_exp);
            // A direct LevelUp adds one level and sets exp to 0, dropping the 1500 that AddExp had
            // carried.
            lm.LevelUp(1);
            Assert.Equal(4, ObscuredPrefs.GetInt("PlayerLevel"));
            Assert.Equal(0, ObscuredPrefs.GetInt("PlayerExp"));
        }
    }
}

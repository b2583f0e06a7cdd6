using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts each test on a fresh engine and an empty saved game, then drives the example host
    /// with the same typed commands a player gives it.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly string prefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".json");

        protected GameTest()
        {
            EngineLoop.RealTimePacing = false;
            UnityEngine.Purchasing.Store.paid = false;
            Assets.Levels.LevelIsOnNow = false;
            Assets.Levels.PlayerWonCurrentLevel = false;
            EngineLoop.Reset();
            UnityEngine.Random.InitState(1);
            // A new game session: a fresh traffic events asset, with no listener of an earlier test's city on it.
            UnityEngine.Object.Destroy(Assets.PathSystemEvents);
            PlayerPrefs.FilePath = prefsFile;
            Scenes.Register();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            PlayerPrefs.FilePath = prefsFile + ".unused";
            File.Delete(prefsFile);
        }

        /// <summary>Loads a scene and runs its first frames.</summary>
        protected void Load(string scene)
        {
            EngineLoop.LoadScene(scene);
            EngineLoop.Run(0.1f);
        }

        /// <summary>Runs typed commands, one a line, and returns what they print.</summary>
        protected static string Type(params string[] lines)
        {
            return string.Concat(lines.Select(Program.Execute));
        }

        protected static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        protected static void NoScriptErrors()
        {
            Assert.Empty(EngineLoop.Errors);
        }
    }
}

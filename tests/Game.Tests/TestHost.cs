using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Starts each test from a fresh engine, with its own PlayerPrefs file and captured output.</summary>
    public abstract class TestHost : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();

        protected TestHost()
        {
            Host.Reset();
            Host.Out = Output;
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".prefs");
        }

        public virtual void Dispose()
        {
            Host.Reset();
            if (File.Exists(PlayerPrefs.FilePath)) File.Delete(PlayerPrefs.FilePath);
        }

        /// <summary>Registers the start's scenes and loads the first one, as the start does.</summary>
        protected static void StartGame() { Play.Program.Start(); }

        protected static void Wait(float seconds) { Host.RunSeconds(seconds); }

        protected static void Press(string key)
        {
            Input.SetKey(key, true); Host.Step();
            Input.SetKey(key, false); Host.Step();
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + " but was " + actual);
        }

        protected static bool OnScreen(string text) { return GUI.Screen.Any(i => i.Text == text); }

        /// <summary>Runs frames until the condition holds, failing after the given simulated seconds.</summary>
        protected static void RunUntil(Func<bool> condition, float seconds, string what)
        {
            for (int i = 0; i < seconds * 60; i++)
            {
                if (condition()) return;
                Host.Step();
            }
            Assert.True(condition(), "timed out waiting for " + what);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using EnginePlayer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test plays on a fresh install: its own data folder and social folder, and a world the
    /// player builds anew. Restart() starts the game again on the same folders.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        protected GamePlayer Player;

        protected GameTest()
        {
            Host.DataPath = Path.Combine(Folder, "data");
            Host.SocialPath = Path.Combine(Folder, "social");
            Host.DeviceId = "device-1";
            Directory.CreateDirectory(Host.DataPath);
            Directory.CreateDirectory(Host.SocialPath);
        }

        /// <summary>Starts the game at a scene, as a new process would.</summary>
        protected GamePlayer Start(string scene = "Load Scene")
        {
            // A new process starts with the store not yet initialised.
            foreach (FieldInfo field in typeof(Rainbow.ShopManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.FieldType.IsInterface) field.SetValue(null, null);
            }
            Player = new GamePlayer(scene);
            return Player;
        }

        /// <summary>Quits the running game and starts it again on the same data.</summary>
        protected GamePlayer Restart(string scene = "Load Scene")
        {
            Player.Command("quit");
            return Start(scene);
        }

        /// <summary>Runs commands; fails on a command that reports a problem.</summary>
        protected void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                string output = Player.Command(command);
                if (!command.StartsWith("show")) Assert.True(output.Length == 0, command + ": " + output);
            }
        }

        protected string Show()
        {
            return Player.Show();
        }

        protected void Wait(float seconds)
        {
            Player.Wait(seconds);
        }

        /// <summary>Writes the social graph file (accounts, devices, sessions, requests).</summary>
        protected void WriteGraph(string json)
        {
            File.WriteAllText(Path.Combine(Host.SocialPath, "facebook.json"), json);
        }

        public void Dispose()
        {
            if (Player != null) Player.Command("quit");
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}

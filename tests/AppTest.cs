using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using EnginePlayer;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Helpers for the menu, map, lives, shop and social tests: the saved state a person would
    /// have on the device or in the social graph, a few walks through the screens, and reading
    /// what the player shows.
    /// </summary>
    public abstract class AppTest : GameTest
    {
        /// <summary>
        /// The social graph: Ann (1001) signs in on this device, already logged in when session is
        /// set; Bob (1002) and Cid (1003) are her friends.
        /// </summary>
        protected void Graph(bool session, string requests = "[]")
        {
            WriteGraph(@"{""accounts"": {""1001"": {""name"": ""Ann"", ""friends"": [""1002"", ""1003""]}, ""1002"": {""name"": ""Bob""},
                ""1003"": {""name"": ""Cid""}}, ""devices"": {""device-1"": ""1001""}, ""requests"": " + requests
                + (session ? @", ""sessions"": {""device-1"": ""1001""}}" : "}"));
        }

        protected string SocialFile(string name)
        {
            string path = Path.Combine(Host.SocialPath, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>The app requests in the social graph, each as "from>to DATA: message".</summary>
        protected List<string> Requests()
        {
            List<string> list = new List<string>();
            using (JsonDocument doc = JsonDocument.Parse(SocialFile("facebook.json")))
            {
                foreach (JsonElement r in doc.RootElement.GetProperty("requests").EnumerateArray())
                {
                    list.Add(r.GetProperty("from").GetString() + ">" + r.GetProperty("to").GetString() + " "
                        + r.GetProperty("data").GetString() + ": " + r.GetProperty("message").GetString());
                }
            }
            return list;
        }

        protected void WriteCloud(string json)
        {
            File.WriteAllText(Path.Combine(Host.SocialPath, "firebase.json"), json);
        }

        /// <summary>Progress in the device's data file: the open level and each level's stars.</summary>
        protected static void Progress(int openLevel, params int[] stars)
        {
            ES2.Save(openLevel, "data.txt?tag=open_level");
            for (int i = 0; i < stars.Length; i++)
            {
                ES2.Save(stars[i], "data.txt?tag=level_" + (i + 1) + "_star");
                ES2.Save(100 * stars[i], "data.txt?tag=level_" + (i + 1) + "_score");
            }
        }

        /// <summary>Lives as saved when the game was left awaySeconds ago with timer seconds to the next life.</summary>
        protected static void Lives(int count, float timer, double awaySeconds)
        {
            PlayerPrefs.SetInt("PrefsLifeCount", count);
            PlayerPrefs.SetFloat("PrefsLifeTimer", timer);
            PlayerPrefs.SetString("PrefsExitDateTime", DateTime.Now.AddSeconds(-awaySeconds).ToString());
            PlayerPrefs.Save();
        }

        /// <summary>Quits, lets the test change saved state, and starts the game again up to the map.</summary>
        protected void Relaunch(Action whileClosed = null)
        {
            Player.Command("quit");
            if (whileClosed != null) whileClosed();
            ToMap();
        }

        /// <summary>Starts the game and walks from the menu to the map.</summary>
        protected void ToMap()
        {
            Start();
            Wait(0.5f);
            Do("click Canvas/Play");
            Wait(0.5f);
        }

        /// <summary>Starts the game signed in: waits for the menu, which comes after the whole sign-in.</summary>
        protected void ToMapSignedIn()
        {
            Start();
            WaitFor("Canvas/Play");
            Wait(0.1f);
            Do("click Canvas/Play");
            Wait(0.5f);
        }

        /// <summary>From the map: a level's button, then Play in its Level Target popup.</summary>
        protected void PlayLevel(int level)
        {
            Do("click Canvas/Map/Content/Levels/Level " + level);
            Wait(0.7f);
            Do("click Canvas/Level Target Popup/Play");
            Wait(0.5f);
        }

        protected bool Has(string line)
        {
            return Show().Split('\n').Contains(line);
        }

        /// <summary>A popup at path that has been shown: it is listed among the open popups.</summary>
        protected bool Open(string path)
        {
            GameObject popup = GamePlayer.Find(path);
            return popup != null && Rainbow.GameManager.Instance.PopupObjects.Any(p => p.Popup.Popup == popup);
        }

        /// <summary>The text shown at a path, or null when nothing active is there.</summary>
        protected string Text(string path)
        {
            string line = Show().Split('\n').FirstOrDefault(l => l.StartsWith(path + ": "));
            return line == null ? null : line.Substring(path.Length + 2);
        }

        /// <summary>Waits (up to max seconds) until the line is shown.</summary>
        protected void WaitFor(string line, float max = 10)
        {
            for (float t = 0; t < max && !Has(line); t += 0.1f)
            {
                Wait(0.1f);
            }
            Assert.True(Has(line), "never shown: " + line + "\n" + Show());
        }

        protected static bool Logged(string start)
        {
            return Host.Log.Any(l => l.StartsWith(start));
        }

        protected static int CountLogged(string start)
        {
            return Host.Log.Count(l => l.StartsWith(start));
        }

        protected static AudioSource Source(string name)
        {
            return GamePlayer.Find("Sound Manager/" + name).GetComponent<AudioSource>();
        }

        /// <summary>
        /// Plays the open level shown on the board until the Win or Out Of Move popup comes: each
        /// time input is open, the first swap (bottom row first) that lines up three fruits.
        /// </summary>
        protected void PlayToTheEnd(float max = 120)
        {
            for (float t = 0; t < max; t += 0.1f)
            {
                string show = Show();
                if (show.Contains("Game UI/Win Popup/Next") || show.Contains("Game UI/Out Of Move Popup/Close")) return;
                List<Move> moves = show.Contains("input open") ? Moves() : null;
                if (moves != null && moves.Count > 0) Do(moves[0].ToString());
                Wait(0.1f);
            }
            Assert.Fail("the level did not end\n" + Show());
        }
    }
}

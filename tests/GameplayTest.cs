using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnginePlayer;
using TMPro;
using UnityEngine;
using Xunit;
using dortatia;

namespace Tests
{
    /// <summary>
    /// Gameplay tests start a level as a person does: the map's level button, then Play on the
    /// Level Target popup. Saved progress opens the shipped levels; each has a fixed seed, so its
    /// boards repeat. A test may play a shipped level with other moves and targets, or a level of
    /// its own, from a copy of the resources.
    /// </summary>
    public abstract class GameplayTest : GameTest, IDisposable
    {
        protected Board Board { get { return Board.Instance; } }

        /// <summary>
        /// Saves progress (levels up to openLevel done, plus extra data tags), opens a level from
        /// the map and waits for its board to take input; the sounds played so far are cleared.
        /// </summary>
        protected Board Play(int level, int openLevel = 6, string extraTags = "")
        {
            File.WriteAllText(Path.Combine(Host.DataPath, "data.txt"), "{\"open_level\": \"" + openLevel + "\"" + extraTags + "}");
            Start("Map Scene");
            Wait(0.5f);
            Do("click Canvas/Map/Content/Levels/Level " + level, "wait 1", "click Canvas/Level Target Popup/Play");
            WaitOpen(8);
            SoundManager.Instance.efxSound.oneShots.Clear();
            return Board;
        }

        void IDisposable.Dispose()
        {
            Dispose();
            Host.ResourcesPath = null;
        }

        /// <summary>A shipped level's file with other moves and targets (same board and seed).</summary>
        protected static string Shipped(int level, int moves, string targets)
        {
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", level + ".json"));
            json = Regex.Replace(json, "\"Moves\": \\d+", "\"Moves\": " + moves);
            return Regex.Replace(json, "\"Targets\": \"[^\"]*\"", "\"Targets\": \"" + targets + "\"");
        }

        /// <summary>
        /// A level of its own: width by height cells, the refill weights and targets, and its seven
        /// layers (background, port, hidden, ice, tile, item, lock), each a row a line top row first.
        /// </summary>
        protected static string Custom(int width, int height, string weight, string targets, params string[] layers)
        {
            return "{\"width\": " + width + ", \"height\": " + height + ", \"properties\": {\"Moves\": 30, \"ScoreStar1\": 500, "
                + "\"ScoreStar2\": 2000, \"ScoreStar3\": 4000, \"Randseed\": 7, \"Weight\": \"" + weight + "\", \"Targets\": \"" + targets
                + "\"}, \"layers\": [" + string.Join(", ", layers.Select(l => "{\"data\": [" + l + "]}")) + "]}";
        }

        /// <summary>Plays with level n replaced: the game reads a copy of the shipped resources.</summary>
        protected void Level(int n, string json)
        {
            string res = Path.Combine(Folder, "Resources");
            if (!Directory.Exists(res))
            {
                Directory.CreateDirectory(Path.Combine(res, "Levels"));
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels")))
                    File.Copy(file, Path.Combine(res, "Levels", Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(res, "Levels", n + ".json"), json);
            Host.ResourcesPath = res;
        }

        /// <summary>A value the game saved in its data file.</summary>
        protected static string Saved(string tag)
        {
            string json = File.ReadAllText(Path.Combine(Host.DataPath, "data.txt"));
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(json)[tag];
        }

        /// <summary>The names of the sound effects played so far.</summary>
        protected static List<string> Sounds()
        {
            return SoundManager.Instance.efxSound.oneShots.Select(c => c.name).ToList();
        }

        /// <summary>Board cells that hold no piece (after a crush, before the refill).</summary>
        protected int Empty()
        {
            int n = 0;
            for (int r = 0; r < Board.rows; r++)
                for (int c = 0; c < Board.cols; c++)
                    if (!Board.tiles[r, c].isNone() && !Board.tiles[r, c].isThrowing() && Board.items[r, c] == null) n++;
            return n;
        }

        /// <summary>Swipes, then runs frames until the swap has resolved (crushed cells empty, refill not started).</summary>
        protected void Swipe(string swipe)
        {
            Do(swipe);
            Wait(0.3f);
        }
        /// <summary>Runs frames until the board takes input again.</summary>
        protected void WaitOpen(float max = 12)
        {
            for (float t = 0; t < max; t += 0.25f)
            {
                Wait(0.25f);
                if (Board != null && Board.items != null && !Board.isLock()) return;
            }
            Assert.Fail("the board stayed locked\n" + Show());
        }

        protected static string Text(string path)
        {
            GameObject go = GamePlayer.Find(path);
            Assert.True(go != null, "no active object at " + path);
            return go.GetComponent<TMP_Text>().text;
        }

        protected static bool Active(string path)
        {
            return GamePlayer.Find(path) != null;
        }
    }
}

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
        /// <summary>A swipe of (R, C) toward Dir that lines up three or more pieces.</summary>
        protected struct Move
        {
            public int R, C;
            public string Dir;
            /// <summary>The cells of the lines of three or more that the swap makes.</summary>
            public List<(int r, int c)> Cells;
            /// <summary>The type of the pieces in those lines.</summary>
            public Item.Type Type;
            public override string ToString() { return "swipe " + R + " " + C + " " + Dir; }
        }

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

        /// <summary>Every swap that lines up three or more plain pieces, found on a copy of the board.</summary>
        protected List<Move> Moves()
        {
            Board b = Board;
            int[,] t = Grid(b);
            List<Move> moves = new List<Move>();
            for (int r = 0; r < b.rows; r++)
                for (int c = 0; c < b.cols; c++)
                {
                    Try(b, t, moves, r, c, 0, 1, "right");
                    Try(b, t, moves, r, c, 1, 0, "up");
                }
            return moves;
        }

        /// <summary>The board's plain pieces by type; other cells are all different negatives.</summary>
        static int[,] Grid(Board b)
        {
            int[,] t = new int[b.rows, b.cols];
            for (int r = 0; r < b.rows; r++)
                for (int c = 0; c < b.cols; c++)
                    t[r, c] = b.itemCanMatch(r, c) && b.items[r, c].isNormal() ? (int)b.items[r, c].type : -1 - r * b.cols - c;
            return t;
        }

        /// <summary>Cells that stand in a line of three or more plain pieces.</summary>
        protected int Lines()
        {
            int[,] t = Grid(Board);
            return Enumerable.Range(0, t.Length).Count(i => Line(t, i / t.GetLength(1), i % t.GetLength(1)).Any());
        }

        static void Try(Board b, int[,] t, List<Move> moves, int r, int c, int dr, int dc, string dir)
        {
            int r2 = r + dr, c2 = c + dc;
            if (!b.canMoveItem(r, c) || !b.canMoveItem(r2, c2)) return;
            Swap(t, r, c, r2, c2);
            List<(int r, int c)> cells = Line(t, r, c).Concat(Line(t, r2, c2)).Distinct().ToList();
            if (cells.Count > 0) moves.Add(new Move { R = r, C = c, Dir = dir, Cells = cells, Type = (Item.Type)t[cells[0].r, cells[0].c] });
            Swap(t, r, c, r2, c2);
        }

        static void Swap(int[,] t, int r, int c, int r2, int c2)
        {
            int x = t[r, c];
            t[r, c] = t[r2, c2];
            t[r2, c2] = x;
        }

        /// <summary>The cells of the row and column lines of three or more through (r, c).</summary>
        static IEnumerable<(int, int)> Line(int[,] t, int r, int c)
        {
            int rows = t.GetLength(0), cols = t.GetLength(1), v = t[r, c];
            int a = c, z = c, lo = r, hi = r;
            while (a > 0 && t[r, a - 1] == v) a--;
            while (z < cols - 1 && t[r, z + 1] == v) z++;
            while (lo > 0 && t[lo - 1, c] == v) lo--;
            while (hi < rows - 1 && t[hi + 1, c] == v) hi++;
            if (z - a >= 2) for (int j = a; j <= z; j++) yield return (r, j);
            if (hi - lo >= 2) for (int i = lo; i <= hi; i++) yield return (i, c);
        }
    }
}

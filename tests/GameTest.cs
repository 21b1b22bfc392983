using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EnginePlayer;
using UnityEngine;
using Xunit;
using dortatia;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test plays on a fresh install: its own data folder and social folder, and a world the
    /// player builds anew.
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

        /// <summary>Every swap that lines up three or more plain pieces, found on a copy of the board.</summary>
        protected List<Move> Moves()
        {
            Board b = Board.Instance;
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
            int[,] t = Grid(Board.Instance);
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

        public void Dispose()
        {
            if (Player != null) Player.Command("quit");
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}

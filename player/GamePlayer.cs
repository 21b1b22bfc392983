// The stand-in for the engine's player: registers and builds the scenes and prefabs, starts the
// first scene, runs frames of simulated time and turns a person's commands into input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using dortatia;

namespace EnginePlayer
{
    /// <summary>
    /// One run of the game. Commands: click PATH, swipe R C up|down|left|right, tap R C, wait S,
    /// show, key NAME, pause, resume, quit.
    /// </summary>
    public sealed class GamePlayer
    {
        public bool Quitting { get; private set; }

        // How many of each source's one-shots the previous show listed.
        readonly Dictionary<AudioSource, int> oneShotsShown = new Dictionary<AudioSource, int>();

        /// <summary>Starts a fresh world at firstScene ("Load Scene" unless named).</summary>
        public GamePlayer(string firstScene = "Load Scene")
        {
            Host.Reset();
            Prefabs.Build();
            Scenes.Register();
            Host.Start(firstScene);
        }

        public static int Main(string[] args)
        {
            Host.Echo = true;
            GamePlayer player = new GamePlayer(args.Length > 0 ? args[0] : "Load Scene");
            string line;
            while (!player.Quitting && (line = Console.ReadLine()) != null)
            {
                string output = player.Command(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            if (!player.Quitting) player.Command("quit");
            return 0;
        }

        public void Wait(float seconds)
        {
            Host.Run(seconds);
        }

        /// <summary>Runs one command, then one frame; returns what the command reports.</summary>
        public string Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || Quitting) return "";
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string output;
            int r, c;
            float seconds;
            KeyCode key;
            try
            {
                switch (verb)
                {
                    case "click":
                        output = Click(rest);
                        break;
                    case "swipe":
                        if (args.Length != 3 || !Int(args[0], out r) || !Int(args[1], out c)) return "usage: swipe R C up|down|left|right";
                        output = Swipe(r, c, args[2]);
                        break;
                    case "tap":
                        if (args.Length != 2 || !Int(args[0], out r) || !Int(args[1], out c)) return "usage: tap R C";
                        output = Tap(r, c);
                        break;
                    case "wait":
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return "usage: wait SECONDS";
                        Wait(seconds);
                        return "";
                    case "show":
                        return Show();
                    case "key":
                        if (!Enum.TryParse(rest, true, out key)) return "unknown key: " + rest;
                        Host.PressKey(key);
                        output = "";
                        break;
                    case "pause":
                        Host.Pause(true);
                        output = "";
                        break;
                    case "resume":
                        Host.Pause(false);
                        output = "";
                        break;
                    case "quit":
                        Quit();
                        return "";
                    default:
                        return "unknown command: " + verb;
                }
                Host.Frame();
            }
            catch (Exception e)
            {
                output = "exception: " + e;
            }
            if (Host.QuitRequested) Quit();
            return output;
        }

        void Quit()
        {
            if (Quitting) return;
            Quitting = true;
            Host.Quit();
        }

        static bool Int(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>The active object at a path of names from a root, e.g. "Canvas/Map/Content".</summary>
        public static GameObject Find(string path)
        {
            return GameObject.Find("/" + path);
        }

        string Click(string path)
        {
            GameObject go = Find(path);
            if (!go) return "no active object at " + path;
            Button button = go.GetComponent<Button>();
            if (button)
            {
                if (!button.interactable) return path + " is not interactable";
                button.onClick.Invoke();
                return "";
            }
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle)
            {
                toggle.isOn = !toggle.isOn;
                return "";
            }
            return "no button or toggle at " + path;
        }

        static Board FindBoard()
        {
            GameObject go = GameObject.FindGameObjectWithTag("Board");
            return go ? go.GetComponent<Board>() : null;
        }

        /// <summary>The screen point of the centre of board cell (r, c), row 0 at the bottom.</summary>
        static Vector2 CellOnScreen(Board board, float r, float c)
        {
            Vector3 local = new Vector3(1.16f * (c + 0.5f), 1.16f * (r + 0.5f), 0);
            return Camera.main.WorldToScreenPoint(board.transform.TransformPoint(local));
        }

        /// <summary>Presses on a cell, drags one cell that way over a few frames, releases.</summary>
        string Swipe(int r, int c, string direction)
        {
            Board board = FindBoard();
            if (!board) return "no board";
            int dr = 0, dc = 0;
            switch (direction.ToLowerInvariant())
            {
                case "up": dr = 1; break;
                case "down": dr = -1; break;
                case "left": dc = -1; break;
                case "right": dc = 1; break;
                default: return "direction must be up, down, left or right";
            }
            Host.SetMouse(CellOnScreen(board, r, c), true);
            Host.Frame();
            for (int step = 1; step <= 4; step++)
            {
                Host.SetMouse(CellOnScreen(board, r + dr * step / 4f, c + dc * step / 4f), true);
                Host.Frame();
            }
            Host.SetMouse(CellOnScreen(board, r + dr, c + dc), false);
            return "";
        }

        string Tap(int r, int c)
        {
            Board board = FindBoard();
            if (!board) return "no board";
            Vector2 point = CellOnScreen(board, r, c);
            Host.SetMouse(point, true);
            Host.Frame();
            Host.SetMouse(point, false);
            return "";
        }

        /// <summary>
        /// The active scene; every active object's path, with its text, [off]/[on] for toggles,
        /// [disabled] for buttons that can't be pressed and the sound of an audio source; then the
        /// board's grid.
        /// </summary>
        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("scene: ").Append(SceneManager.GetActiveScene().name).Append('\n');
            foreach (GameObject root in Host.Roots())
            {
                if (root && root.activeSelf) ShowObject(sb, root.transform, root.name);
            }
            Board board = FindBoard();
            if (board && board.items != null && board.tiles != null) ShowBoard(sb, board);
            return sb.ToString().TrimEnd('\n');
        }

        void ShowObject(StringBuilder sb, Transform t, string path)
        {
            sb.Append(path);
            TMP_Text tmp = t.GetComponent<TMP_Text>();
            Text text = t.GetComponent<Text>();
            if (tmp) sb.Append(": ").Append(tmp.text);
            else if (text) sb.Append(": ").Append(text.text);
            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle) sb.Append(toggle.isOn ? " [on]" : " [off]");
            Button button = t.GetComponent<Button>();
            if (button && !button.interactable) sb.Append(" [disabled]");
            AudioSource source = t.GetComponent<AudioSource>();
            if (source) ShowSound(sb, source);
            sb.Append('\n');
            // The board's pieces, tiles and borders are shown as the grid below.
            if (t.GetComponent<Board>()) return;
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf) ShowObject(sb, child, path + "/" + child.name);
            }
        }

        /// <summary>
        /// " [clip NAME, playing|stopped]" (", muted" when muted), then the one-shot clips played
        /// since the previous show.
        /// </summary>
        void ShowSound(StringBuilder sb, AudioSource source)
        {
            sb.Append(" [clip ").Append(source.clip ? source.clip.name : "none")
              .Append(source.isPlaying ? ", playing" : ", stopped").Append(source.mute ? ", muted]" : "]");
            int shown;
            if (!oneShotsShown.TryGetValue(source, out shown) || shown > source.oneShots.Count) shown = 0;
            if (source.oneShots.Count > shown)
            {
                sb.Append(" one-shots: ").Append(string.Join(", ", source.oneShots.Skip(shown).Select(c => c ? c.name : "none")));
            }
            oneShotsShown[source] = source.oneShots.Count;
        }

        static readonly FieldInfo HintSequence = typeof(Item).GetField("hintSequence", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly string TypeLetters = "BRPYGO*EIIKKKK";
        static readonly string SpecialMarks = " -|wxsc ";

        /// <summary>
        /// One line a row, top row first, each cell four characters: ~ when the piece wiggles for
        /// the hint, the piece (B R P Y G O fruit, * bomb, E bee, I ice cream, K biscuit, .
        /// none), its special (- | striped, w wrapped, x crosswise, s squared, c coloured bomb)
        /// and its tile (l lock, f frosting, i ice); a cell that is not on the board is blank.
        /// </summary>
        static void ShowBoard(StringBuilder sb, Board board)
        {
            sb.Append("board ").Append(board.rows).Append('x').Append(board.cols)
              .Append(board.isLock() ? ", input locked" : ", input open").Append('\n');
            sb.Append("   ");
            for (int c = 0; c < board.cols; c++) sb.Append(' ').Append(c).Append("  ");
            sb.Append('\n');
            for (int r = board.rows - 1; r >= 0; r--)
            {
                sb.Append(r.ToString().PadLeft(2)).Append(' ');
                for (int c = 0; c < board.cols; c++)
                {
                    Tile tile = board.tiles[r, c];
                    if (tile == null || tile.isNone())
                    {
                        sb.Append("    ");
                        continue;
                    }
                    Item item = board.items[r, c];
                    Sequence hint = item != null ? (Sequence)HintSequence.GetValue(item) : null;
                    sb.Append(hint != null && hint.IsPlaying() ? '~' : ' ');
                    int type = item != null ? (int)item.type : -1;
                    sb.Append(type >= 0 && type < TypeLetters.Length ? TypeLetters[type] : '.');
                    sb.Append(item != null ? SpecialMarks[(int)item.getSpecial()] : ' ');
                    Tile.Option o = tile.options;
                    sb.Append((o & Tile.Option.LOCK) != 0 ? 'l' : (o & Tile.Option.FROSTING) != 0 ? 'f' : (o & Tile.Option.ICE) != 0 ? 'i' : ' ');
                }
                sb.Append('\n');
            }
        }
    }
}

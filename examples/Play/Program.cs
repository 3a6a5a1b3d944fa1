// The start: it does the engine host's part. It registers the scenes the game loads by name (built in
// code, as the engine would load them), loads "PreGame", runs frames and takes typed input, one
// command a line (see README.md). The optional argument is the page address of the web player.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Play
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0) Application.SetWebPage(args[0]);
            Start();
            Console.WriteLine("Scenes: " + string.Join(", ", Host.Scenes) + ". Type commands (wait 2, press tab, click Play, screen, quit).");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit" || line == "exit") break;
                try { Run(line); }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException) { Console.WriteLine("? " + line + " (see README.md for the commands)"); }
            }
            Host.Quit();
            return 0;
        }

        /// <summary>Registers every scene and loads the first one, as the player does when it starts.</summary>
        public static void Start()
        {
            Scenes.RegisterAll();
            Host.LoadLevel("PreGame");
            Host.Step();
        }

        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Runs one typed command.</summary>
        public static void Run(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            switch (w[0])
            {
                case "wait": Host.RunSeconds(Num(w[1])); break;
                case "frames": Host.RunFrames((int)Num(w[1])); break;
                case "press":
                    Input.SetKey(rest, true); Host.Step();
                    Input.SetKey(rest, false); Host.Step();
                    break;
                case "hold":
                    string key = string.Join(" ", w.Skip(1).Take(w.Length - 2));
                    Input.SetKey(key, true); Host.RunSeconds(Num(w[w.Length - 1]));
                    Input.SetKey(key, false); Host.Step();
                    break;
                case "down": Input.SetKey(rest, true); Host.Step(); break;
                case "up": Input.SetKey(rest, false); Host.Step(); break;
                case "mouse": Input.MoveMouse(Num(w[1]), Num(w[2])); Host.Step(); break;
                case "wheel": Input.Scroll(Num(w[1])); Host.Step(); break;
                case "click": GUI.Click(rest); Host.Step(); break;
                case "clickat": GUI.ClickAt(Num(w[1]), Num(w[2])); Host.Step(); break;
                case "slider": GUI.SetSlider((int)Num(w[1]), Num(w[2])); Host.Step(); break;
                case "screen": PrintScreen(); break;
                case "where": PrintWhere(); break;
                case "load": Application.LoadLevel(rest); Host.Step(); break;
                default: Console.WriteLine("? " + line + " (see README.md for the commands)"); break;
            }
        }

        static void PrintScreen()
        {
            Console.WriteLine("screen (" + Application.loadedLevelName + ", " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : "") + "):");
            foreach (GUIItem item in GUI.Screen) Console.WriteLine("  " + item);
            // The 3D objects the loader shows: the centre and the progress bar.
            foreach (Renderer r in Host.Behaviours<Renderer>().Where(r => r.enabled && r.name.StartsWith("Loader ")))
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  object \"{0}\" scale {1:0.00}", r.name, r.transform.localScale.x));
        }

        static void PrintWhere()
        {
            Level active = LevelManager.instance ? LevelManager.instance.ActiveLevel : null;
            Console.WriteLine("level " + Application.loadedLevelName + (active ? " (active: " + active.name + ")" : "") + ", time scale " + Time.timeScale);
            GameObject player = GameObject.FindWithTag("Player");
            if (!player) return;
            Transform p = player.transform;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "player at {0} facing {1:0}", p.position, p.eulerAngles.y));
            // The bots around and the HUD's waypoints, with the turn that faces each (what the player would see).
            var seen = Host.Behaviours<MonoBehaviour>().Where(b => (b is BaseBot bb && bb.health > 0) || b is BaseBot_old || b is GunBot_old || b is SwarmBot_old2)
                .Select(b => b.transform).ToList();
            if (WaypointManager.instance) seen.AddRange(WaypointManager.instance.waypoints.Where(w => w));
            foreach (Transform t in seen)
            {
                Vector3 d = t.position - p.position;
                float turn = Mathf.DeltaAngle(p.eulerAngles.y, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0} at {1:0.0} m, turn {2:0}", t.name, d.magnitude, turn));
            }
        }
    }
}

// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): time, input, screen,
// application, settings kept in files and the engine's small static services, written from the
// scripts' calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Supplies the engine's static services from state the host drives. Each frame the host calls
    /// the BeginFrame methods, which step Time by a fixed sixtieth of a second and turn the keys
    /// set through Input.SetKey into this frame's held, pressed and released sets. Input.EndFrame
    /// then keeps them for the next frame's comparison. Axes and buttons are read lazily from
    /// InputManager.txt, and tags and layers from TagManager.txt, through Settings.Read, which
    /// skips blank and '#' lines and splits the rest at '|'. Several classes have Reset methods
    /// that restore their starting values.
    /// </summary>
    public static class Time
    {
        static double s_Time, s_Realtime;
        static float s_TimeScale = 1f;
        static int s_FrameCount;
        public static float time { get { return (float)s_Time; } }
        public static float deltaTime { get { return Host.FrameTime * s_TimeScale; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Mathf.Max(0f, value); } }
        public static int frameCount { get { return s_FrameCount; } }
        /// <summary>
        /// Time advances a fixed 1/60 s per frame here, scaled by timeScale for time, however long
        /// the frame took; Unity measures each frame's real duration.
        /// </summary>
        internal static void BeginFrame() { s_FrameCount++; s_Time += s_TimeScale / 60.0; s_Realtime += 1.0 / 60.0; }
        internal static void Reset() { s_Time = 0; s_Realtime = 0; s_FrameCount = 0; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    /// <summary>Input put in by the host; named axes and buttons come from src/Settings/InputManager.txt.</summary>
    public static class Input
    {
        class Axis { public string name, kind, pos, neg, altPos, altNeg; public float sensitivity = 1f; }
        static List<Axis> s_Axes;
        static readonly HashSet<string> s_Held = new HashSet<string>(), s_Prev = new HashSet<string>();
        static readonly HashSet<string> s_Down = new HashSet<string>(), s_Up = new HashSet<string>();
        static HashSet<string> s_Now = new HashSet<string>();
        static float s_MouseX, s_MouseY, s_Wheel, s_FrameMouseX, s_FrameMouseY, s_FrameWheel;
        static Vector3 s_MousePosition = new Vector3(512, 384, 0);

        /// <summary>Unity's name of a key code, e.g. KeyCode.LeftAlt is "left alt".</summary>
        public static string KeyName(KeyCode k)
        {
            if (k >= KeyCode.A && k <= KeyCode.Z) return ((char)k).ToString();
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((char)k).ToString();
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return "[" + (k - KeyCode.Keypad0) + "]";
            if (k >= KeyCode.F1 && k <= KeyCode.F12) return "f" + (k - KeyCode.F1 + 1);
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2) return "mouse " + (k - KeyCode.Mouse0);
            switch (k)
            {
                case KeyCode.Backspace: return "backspace";
                case KeyCode.Tab: return "tab";
                case KeyCode.Return: return "return";
                case KeyCode.Escape: return "escape";
                case KeyCode.Space: return "space";
                case KeyCode.KeypadPeriod: return "[.]";
                case KeyCode.KeypadDivide: return "[/]";
                case KeyCode.KeypadMultiply: return "[*]";
                case KeyCode.KeypadMinus: return "[-]";
                case KeyCode.KeypadPlus: return "[+]";
                case KeyCode.KeypadEnter: return "enter";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.RightArrow: return "right";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.RightShift: return "right shift";
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.RightControl: return "right ctrl";
                case KeyCode.LeftControl: return "left ctrl";
                case KeyCode.RightAlt: return "right alt";
                case KeyCode.LeftAlt: return "left alt";
            }
            return k.ToString().ToLowerInvariant();
        }

        static List<Axis> Axes
        {
            get
            {
                if (s_Axes != null) return s_Axes;
                s_Axes = new List<Axis>();
                foreach (string[] f in Settings.Read("InputManager.txt"))
                {
                    var a = new Axis { name = f[0], kind = f[1], pos = At(f, 2), neg = At(f, 3), altPos = At(f, 4), altNeg = At(f, 5) };
                    if (f.Length > 6 && f[6] != "") a.sensitivity = float.Parse(f[6], CultureInfo.InvariantCulture);
                    s_Axes.Add(a);
                }
                return s_Axes;
            }
        }
        static string At(string[] f, int i) { return i < f.Length && f[i] != "" ? f[i] : null; }

        // --- host side
        public static void SetKey(string key, bool down) { if (down) s_Held.Add(key); else s_Held.Remove(key); }
        public static void MoveMouse(float dx, float dy) { s_MouseX += dx; s_MouseY += dy; s_MousePosition += new Vector3(dx, dy, 0); }
        public static void Scroll(float delta) { s_Wheel += delta; }
        internal static void Reset()
        {
            s_Held.Clear(); s_Prev.Clear(); s_Down.Clear(); s_Up.Clear(); s_Now.Clear();
            s_MouseX = s_MouseY = s_Wheel = s_FrameMouseX = s_FrameMouseY = s_FrameWheel = 0;
            s_MousePosition = new Vector3(512, 384, 0);
        }
        internal static void BeginFrame()
        {
            s_Now = new HashSet<string>(s_Held);
            s_Down.Clear(); s_Up.Clear();
            foreach (string k in s_Now) if (!s_Prev.Contains(k)) s_Down.Add(k);
            foreach (string k in s_Prev) if (!s_Now.Contains(k)) s_Up.Add(k);
            s_FrameMouseX = s_MouseX; s_FrameMouseY = s_MouseY; s_FrameWheel = s_Wheel;
            s_MouseX = s_MouseY = s_Wheel = 0;
        }
        internal static void EndFrame() { s_Prev.Clear(); s_Prev.UnionWith(s_Now); }

        // --- script side
        public static bool GetKey(string name) { return s_Now.Contains(name); }
        public static bool GetKeyDown(string name) { return s_Down.Contains(name); }
        public static bool GetKeyUp(string name) { return s_Up.Contains(name); }
        public static bool GetKey(KeyCode key) { return GetKey(KeyName(key)); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(KeyName(key)); }
        public static bool GetKeyUp(KeyCode key) { return GetKeyUp(KeyName(key)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse " + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp("mouse " + button); }
        public static Vector3 mousePosition { get { return s_MousePosition; } }

        static Axis Find(string name)
        {
            Axis a = Axes.FirstOrDefault(x => x.name == name);
            if (a == null) throw new ArgumentException("Input Axis " + name + " is not setup.");
            return a;
        }
        static bool Any(Axis a, Func<string, bool> test, bool positive)
        {
            return positive ? (a.pos != null && test(a.pos)) || (a.altPos != null && test(a.altPos))
                            : (a.neg != null && test(a.neg)) || (a.altNeg != null && test(a.altNeg));
        }
        public static float GetAxis(string axisName)
        {
            Axis a = Find(axisName);
            if (a.kind == "mouse")
                return (a.pos == "x" ? s_FrameMouseX : a.pos == "y" ? s_FrameMouseY : s_FrameWheel) * a.sensitivity;
            // Keys give an instant -1, 0 or 1 times the sensitivity here, with no ramp; Unity
            // moves keyboard axes gradually toward that target using the axis's gravity and
            // sensitivity.
            return ((Any(a, GetKey, true) ? 1f : 0f) - (Any(a, GetKey, false) ? 1f : 0f)) * a.sensitivity;
        }
        public static bool GetButton(string buttonName) { Axis a = Find(buttonName); return Any(a, GetKey, true) || Any(a, GetKey, false); }
        public static bool GetButtonDown(string buttonName) { Axis a = Find(buttonName); return Any(a, GetKeyDown, true) || Any(a, GetKeyDown, false); }
        public static bool GetButtonUp(string buttonName) { Axis a = Find(buttonName); return Any(a, GetKeyUp, true) || Any(a, GetKeyUp, false); }
    }

    /// <summary>Reads the project's plain settings files (src/Settings, copied beside the program).</summary>
    internal static class Settings
    {
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Settings");
        public static IEnumerable<string[]> Read(string file)
        {
            string path = Path.Combine(Folder, file);
            if (!File.Exists(path)) { Host.LogError("Settings file missing: " + path); yield break; }
            foreach (string line in File.ReadAllLines(path))
            {
                string l = line.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                yield return l.Split('|').Select(x => x.Trim()).ToArray();
            }
        }
    }

    /// <summary>Tags and layers from src/Settings/TagManager.txt ("tag | name" and "layer | index | name").</summary>
    internal static class Tags
    {
        static HashSet<string> s_Tags;
        static Dictionary<string, int> s_Layers;
        static void Load()
        {
            if (s_Tags != null) return;
            s_Tags = new HashSet<string>(); s_Layers = new Dictionary<string, int>();
            foreach (string[] f in Settings.Read("TagManager.txt"))
            {
                if (f[0] == "tag") s_Tags.Add(f[1]);
                else if (f[0] == "layer") s_Layers[f[2]] = int.Parse(f[1]);
            }
        }
        public static bool Known(string tag) { Load(); return s_Tags.Contains(tag); }
        public static int Layer(string name) { Load(); return s_Layers.TryGetValue(name, out int i) ? i : -1; }
    }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static int NameToLayer(string layerName) { return Tags.Layer(layerName); }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed list here; Unity lists the modes the display supports.
        /// </summary>
        static readonly Resolution[] s_Resolutions =
        {
            new Resolution { width = 800, height = 600, refreshRate = 60 },
            new Resolution { width = 1024, height = 768, refreshRate = 60 },
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1280, height = 1024, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        static int s_Width = 1024, s_Height = 768;
        static bool s_FullScreen;
        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; } }
        public static bool lockCursor { get; set; }
        public static bool showCursor { get; set; } = true;
        public static Resolution[] resolutions { get { return (Resolution[])s_Resolutions.Clone(); } }
        /// <summary>The monitor's resolution: the desktop's, or the one set in fullscreen.</summary>
        public static Resolution currentResolution
        {
            // When windowed this reports the last listed mode, 1920 x 1080 at 60 Hz; Unity reports
            // the real desktop resolution.
            get { return s_FullScreen ? new Resolution { width = s_Width, height = s_Height, refreshRate = 60 } : s_Resolutions[s_Resolutions.Length - 1]; }
        }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width; s_Height = height; s_FullScreen = fullscreen;
            Debug.Log("Screen: " + width + " x " + height + (fullscreen ? " fullscreen" : " windowed"));
        }
        internal static void Reset() { s_Width = 1024; s_Height = 768; s_FullScreen = false; lockCursor = false; showCursor = true; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5, WindowsEditor = 7, LinuxPlayer = 13
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        static string s_AbsoluteURL = "";
        static RuntimePlatform s_Platform = RuntimePlatform.WindowsPlayer;
        /// <summary>Makes the player a web player on the given page (the start's page address).</summary>
        public static void SetWebPage(string url) { s_AbsoluteURL = url ?? ""; s_Platform = url == null ? RuntimePlatform.WindowsPlayer : RuntimePlatform.WindowsWebPlayer; }
        /// <summary>Every ExternalCall the game made (the web page is not there).</summary>
        public static readonly List<string> ExternalCalls = new List<string>();
        internal static void Reset() { SetWebPage(null); ExternalCalls.Clear(); }

        public static void LoadLevel(string name) { Host.RequestLoad(name, false); }
        public static void LoadLevelAdditive(string name) { Host.RequestLoad(name, true); }
        public static string loadedLevelName { get { return Host.s_LoadedLevelName; } }
        public static bool isLoadingLevel { get { return Host.IsLoading; } }
        public static void ExternalCall(string functionName, params object[] args)
        {
            string call = functionName + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")";
            ExternalCalls.Add(call);
            Debug.Write("ExternalCall: " + call);
        }
        public static string absoluteURL { get { return s_AbsoluteURL; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/'); } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return s_Platform; } }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        /// <summary>
        /// Only prints a line here; Unity closes the running player.
        /// </summary>
        public static void Quit() { Debug.Write("Application.Quit"); }
    }

    /// <summary>PlayerPrefs kept in a plain file ("key|kind|value" lines); its path is a setting.</summary>
    public static class PlayerPrefs
    {
        static string s_Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin", "playerprefs.txt");
        static Dictionary<string, string> s_Values;
        public static string FilePath { get { return s_Path; } set { s_Path = value; s_Values = null; } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(s_Path))
                    foreach (string line in File.ReadAllLines(s_Path))
                    {
                        int i = line.LastIndexOf('=');
                        if (i > 0) s_Values[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                return s_Values;
            }
        }
        static void Save()
        {
            string dir = Path.GetDirectoryName(s_Path);
            if (dir != "") Directory.CreateDirectory(dir);
            File.WriteAllLines(s_Path, Values.Select(p => p.Key + "=" + p.Value));
        }
        /// <summary>
        /// Each set rewrites the whole file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
    }

    public static class Debug
    {
        internal static void Write(string line) { Host.Out.WriteLine("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(7) + "] " + line); }
        public static void Log(object message) { Write(Convert.ToString(message, CultureInfo.InvariantCulture)); }
        public static void LogError(object message) { Host.LogError(Convert.ToString(message, CultureInfo.InvariantCulture)); }
        /// <summary>
        /// Empty here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        /// <summary>
        /// Empty here; Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// A fixed 0 here; Unity reports the graphics card's memory.
        /// </summary>
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "None (stand-in)"; } }
    }

    /// <summary>The web player's cache licence: the stand-in never authorizes it.</summary>
    public static class Caching
    {
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// Always false here; Unity returns true when the signature authorizes the cache.
        /// </summary>
        public static bool Authorize(string name, string domain, int size, string signature) { return false; }
    }

    public enum QualityLevel { Fastest = 0, Fast = 1, Simple = 2, Good = 3, Beautiful = 4, Fantastic = 5 }
    public static class QualitySettings
    {
        static QualityLevel s_Level = QualityLevel.Good;
        public static QualityLevel currentLevel { get { return s_Level; } set { s_Level = value; } }
        public static void IncreaseLevel() { if (s_Level < QualityLevel.Fantastic) s_Level++; }
        public static void DecreaseLevel() { if (s_Level > QualityLevel.Fastest) s_Level--; }
        internal static void Reset() { s_Level = QualityLevel.Good; }
    }

    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; set; } = "";
    }

    public sealed class AssetBundle : Object
    {
        public byte[] bytes;
    }
}

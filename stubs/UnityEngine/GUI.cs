// Part of the plain stand-in of the Unity engine (stubs/UnityEngine): the immediate-mode GUI. Every
// drawn item is recorded with its text and, where known, its screen rect: that list is the screen.
// Clicks and slider values are put in by the host and reported by the control they hit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>One drawn item of the screen.</summary>
    public sealed class GUIItem
    {
        public string Kind, Text, Style;
        public Rect? Rect;
        public int Depth;
        public Color Color;
        public override string ToString()
        {
            string s = Kind + (Text != null ? " \"" + Text + "\"" : "");
            if (Rect.HasValue)
            {
                Rect r = Rect.Value;
                s += string.Format(CultureInfo.InvariantCulture, " at ({0:0},{1:0} {2:0}x{3:0})", r.x, r.y, r.width, r.height);
            }
            if (Color.a < 0.999f) s += string.Format(CultureInfo.InvariantCulture, " alpha {0:0.00}", Color.a);
            return s;
        }
    }

    public sealed class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { name = other.name; alignment = other.alignment; }
        public static GUIStyle none { get { return new GUIStyle { name = "none" }; } }
        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle[] customStyles = new GUIStyle[0];
        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { label, box, button }.Concat(customStyles))
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return new GUIStyle { name = styleName };
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string m_Kind; internal readonly float m_Value;
        internal GUILayoutOption(string kind, float value) { m_Kind = kind; m_Value = value; }
    }

    public static class GUI
    {
        internal static readonly List<GUIItem> s_Items = new List<GUIItem>();
        static List<GUIItem> s_Screen = new List<GUIItem>();
        static readonly Stack<Vector2> s_Groups = new Stack<Vector2>();
        static string s_ClickText;
        static int s_ClickNth, s_ClickSeen;
        static Vector2? s_ClickPoint;
        static readonly Dictionary<int, float> s_Sliders = new Dictionary<int, float>();
        static int s_SliderIndex;
        static readonly GUISkin s_DefaultSkin = new GUISkin { name = "default" };
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get { return s_Skin ? s_Skin : s_DefaultSkin; } set { s_Skin = value; } }

        // --- host side
        /// <summary>The items drawn in the last frame, back to front.</summary>
        public static IReadOnlyList<GUIItem> Screen { get { return s_Screen; } }
        /// <summary>Clicks the control with that text; "text#2" clicks the second one with it.</summary>
        public static void Click(string text)
        {
            var m = System.Text.RegularExpressions.Regex.Match(text, @"^(.+)#(\d+)$");
            s_ClickText = m.Success ? m.Groups[1].Value : text;
            s_ClickNth = m.Success ? int.Parse(m.Groups[2].Value) : 1;
            s_ClickSeen = 0;
        }
        public static void ClickAt(float x, float y) { s_ClickPoint = new Vector2(x, y); }
        public static void SetSlider(int index, float value) { s_Sliders[index] = value; }
        internal static void Reset() { s_Items.Clear(); s_Screen = new List<GUIItem>(); s_ClickText = null; s_ClickPoint = null; s_Sliders.Clear(); }
        internal static void BeginFrame() { s_Items.Clear(); s_SliderIndex = 0; }
        internal static void BeginScript()
        {
            color = backgroundColor = contentColor = Color.white;
            depth = 0; matrix = Matrix4x4.identity; s_Skin = null; enabled = true;
            s_Groups.Clear();
        }
        internal static void EndFrame()
        {
            s_Screen = new List<GUIItem>(s_Items);
            if (s_Screen.Any(i => i.Depth != s_Screen[0].Depth))
                s_Screen = s_Items.Select((item, i) => (item, i)).OrderByDescending(p => p.item.Depth).ThenBy(p => p.i).Select(p => p.item).ToList();
            s_ClickText = null; s_ClickPoint = null; s_Sliders.Clear();
        }

        internal static Rect ToScreen(Rect r)
        {
            Vector2 o = s_Groups.Count > 0 ? s_Groups.Peek() : Vector2.zero;
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.y + o.y, 0));
            Vector3 b = matrix.MultiplyPoint3x4(new Vector3(r.x + o.x + r.width, r.y + o.y + r.height, 0));
            return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
        }

        internal static GUIItem Record(string kind, string text, Rect? rect, GUIStyle style = null)
        {
            var item = new GUIItem { Kind = kind, Text = text, Rect = rect.HasValue ? ToScreen(rect.Value) : (Rect?)null, Depth = depth, Color = color, Style = style?.name };
            s_Items.Add(item);
            return item;
        }

        internal static bool Clicked(GUIItem item, string label = null)
        {
            if (!enabled) return false;
            bool hit = s_ClickText != null && (s_ClickText == item.Text || s_ClickText == label) && ++s_ClickSeen == s_ClickNth
                || (s_ClickPoint.HasValue && item.Rect.HasValue && item.Rect.Value.Contains(s_ClickPoint.Value));
            if (hit) { s_ClickText = null; s_ClickPoint = null; }
            return hit;
        }

        internal static float Slider(float value, float min, float max)
        {
            int i = s_SliderIndex++;
            return s_Sliders.TryGetValue(i, out float v) ? Mathf.Clamp(v, Mathf.Min(min, max), Mathf.Max(min, max)) : value;
        }

        static string Name(Texture t) { return t ? t.name : "(none)"; }

        public static void Label(Rect position, string text) { Record("label", text, position); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", text, position, style); }
        public static void Label(Rect position, Texture image) { Record("texture", Name(image), position); }
        public static void Box(Rect position, string text) { Record("box", text, position); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("box", text, position, style); }
        public static void DrawTexture(Rect position, Texture image) { Record("texture", Name(image), position); }
        public static bool Button(Rect position, string text) { return Clicked(Record("button", text, position)); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(Record("button", text, position, style)); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Clicked(Record("button", Name(image), position, style)); }
        public static bool Toggle(Rect position, bool value, string text)
        {
            return Clicked(Record("toggle", text + (value ? " [x]" : " [ ]"), position), text) ? !value : value;
        }
        /// <summary>
        /// The text comes back as given, so typing never changes it, while Unity returns the edited
        /// text.
        /// </summary>
        public static string TextArea(Rect position, string text, int maxLength) { Record("textarea", text, position); return text; }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Record("slider", value.ToString("0.00", CultureInfo.InvariantCulture), position);
            return Slider(value, leftValue, rightValue);
        }

        public static void BeginGroup(Rect position) { BeginGroup(position, "", GUIStyle.none); }
        public static void BeginGroup(Rect position, GUIStyle style) { BeginGroup(position, "", style); }
        public static void BeginGroup(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text)) Record("group", text, position, style);
            Vector2 o = s_Groups.Count > 0 ? s_Groups.Peek() : Vector2.zero;
            s_Groups.Push(new Vector2(o.x + position.x, o.y + position.y));
        }
        public static void EndGroup() { if (s_Groups.Count > 0) s_Groups.Pop(); }

        public delegate void WindowFunction(int id);
        /// <summary>
        /// The window function runs at once, inside this call, and the same rect comes back. Unity
        /// runs window functions after the rest of OnGUI and returns the rect as the user dragged
        /// it.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Record("window", text, clientRect, style);
            BeginGroup(clientRect);
            func(id);
            EndGroup();
            return clientRect;
        }
        public static void BringWindowToFront(int windowID) { }
    }

    public static class GUILayout
    {

        /// <summary>
        /// Layout items get no rect because nothing is laid out, so ClickAt never hits them and
        /// only Click by text does. Unity places them and hits them by position.
        /// </summary>
        static GUIItem Item(string kind, string text, GUIStyle style = null) { return GUI.Record(kind, text, null, style); }

        public static void BeginArea(Rect screenRect) { GUI.BeginGroup(screenRect); }
        public static void EndArea() { GUI.EndGroup(); }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(Item("button", text)); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Clicked(Item("button", text, style)); }
        public static void Label(string text, params GUILayoutOption[] options) { Item("label", text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Item("label", text, style); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { Item("texture", image ? image.name : "(none)", style); }
        public static void Box(string text, params GUILayoutOption[] options) { Item("box", text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked(Item("toggle", text + (value ? " [x]" : " [ ]")), text) ? !value : value;
        }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Item("slider", value.ToString("0.00", CultureInfo.InvariantCulture));
            return GUI.Slider(value, leftValue, rightValue);
        }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("expandWidth", expand ? 1 : 0); }
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            Matrix4x4 m = Matrix4x4.TRS(new Vector3(pivotPoint.x, pivotPoint.y, 0), Quaternion.identity, new Vector3(scale.x, scale.y, 1))
                        * Matrix4x4.TRS(new Vector3(-pivotPoint.x, -pivotPoint.y, 0), Quaternion.identity, Vector3.one);
            GUI.matrix = m * GUI.matrix;
        }
    }

    /// <summary>Low-level drawing: nothing is drawn, the calls are accepted.</summary>
    public static class GL
    {
        public const int QUADS = 7, LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
    }
}

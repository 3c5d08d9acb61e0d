// Stand-in for Unity: IMGUI. Every control drawn adds a line to the current frame; a button or toggle
// reports a click only when the host queued a click on its exact text and it is enabled. Styles and
// layout groups hold values and draw nothing.
using System.Text.RegularExpressions;
using UnityStandIn;

namespace UnityEngine
{
    public class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new(), hover = new(), onNormal = new(), onHover = new(), onActive = new();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            onNormal = other.onNormal.Copy();
            onHover = other.onHover.Copy();
            onActive = other.onActive.Copy();
            richText = other.richText;
            wordWrap = other.wordWrap;
            fontSize = other.fontSize;
            alignment = other.alignment;
        }

        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }

        // The text as shown: rich text tags are rendered, not printed, when the style allows them.
        internal static string Shown(string text, GUIStyle style) =>
            style != null && style.richText ? Regex.Replace(text, "</?(b|i|size|color)(=[^>]*)?>", "") : text;
    }

    public class GUISkin
    {
        public readonly GUIStyle label = new(), toggle = new();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static GUISkin skin { get; } = new();

        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, null, options);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            text = GUIStyle.Shown(text, style);
            return Host.Control("[" + text + "]", text);
        }

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, null, options);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) =>
            Host.Draw(GUIStyle.Shown(text, style));

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            text = GUIStyle.Shown(text, style);
            return Host.Control((value ? "[x] " : "[ ] ") + text, text) ? !value : value;
        }

        public static void Space(float pixels) { }

        public static void FlexibleSpace() { }

        public static GUILayoutOption Height(float height) => new();
    }
}

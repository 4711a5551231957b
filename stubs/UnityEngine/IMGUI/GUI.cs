// Stand-in for Unity's immediate-mode GUI: OnGUI runs once a frame; what it draws is kept for the host's `show`, and a button answers true after the host's `gui LABEL`.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() {}
    }

    public static class GUI
    {
        /// <summary>
        /// The rect is ignored here, while Unity draws the label inside it; only the text is
        /// recorded for the host.
        /// </summary>
        public static void Label(Rect position, string text) { IMGUI.Drawing.Add("Label " + text); }
        /// <summary>
        /// The style is ignored here, whereas Unity draws the text with its colour, size and
        /// alignment.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { IMGUI.Drawing.Add("Label " + text); }
    }

    // Layout is not computed: areas, groups and spaces draw nothing.
    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) {}
        public static void EndArea() {}
        public static void BeginHorizontal(params GUILayoutOption[] options) {}
        public static void EndHorizontal() {}
        public static void BeginVertical(params GUILayoutOption[] options) {}
        public static void EndVertical() {}
        public static void FlexibleSpace() {}
        /// <summary>
        /// The width is not kept in the returned option, unlike Unity, where it sets the control's
        /// minimum width.
        /// </summary>
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static bool Button(string text, params GUILayoutOption[] options) { return IMGUI.Button(text); }
    }

    internal static class IMGUI
    {
        internal static readonly List<string> Drawing = new List<string>();
        static readonly List<string> _drawn = new List<string>();
        static string _pendingClick;
        static bool _clicked;

        internal static void Init()
        {
            Host.Commands["gui"] = a => Click(string.Join(" ", a.Skip(1)));
            Host.ShowExtra += lines => lines.AddRange(_drawn.Select(d => "[GUI] " + d));
            Host.ResetHooks += () => { Drawing.Clear(); _drawn.Clear(); _pendingClick = null; };
            Engine.GUIPass += Pass;
        }

        static void Pass()
        {
            Drawing.Clear();
            Engine.Broadcast("OnGUI");
            _drawn.Clear();
            _drawn.AddRange(Drawing);
        }

        // gui LABEL: the first button with that label answers true on the next OnGUI pass; one frame runs.
        static void Click(string label)
        {
            _pendingClick = label;
            _clicked = false;
            try { Host.Frame(); }
            finally { _pendingClick = null; }
            if (!_clicked) Host.Print("[Host] gui: no IMGUI button " + label);
        }

        internal static bool Button(string text)
        {
            Drawing.Add("Button " + text);
            if (_pendingClick == null || text != _pendingClick) return false;
            _pendingClick = null;
            _clicked = true;
            return true;
        }
    }
}

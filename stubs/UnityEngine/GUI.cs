// Stand-in for UnityEngine.GUI, GUILayout, GUIStyle, GUISkin, GUIContent and GUILayoutOption (immediate-mode GUI):
// nothing is drawn. A Button returns true when the player program has queued a click on its label
// (GUI.QueueClick), a slider or text field returns a queued value (GUI.QueueSlider, GUI.QueueText) or
// else the value it was given. Labels, buttons and fields drawn in the current frame are listed in GUI.drawn.
using System.Collections.Generic;
namespace UnityEngine
{
    public class GUIStyle
    {
        public float fixedWidth, fixedHeight;
        public int fontSize;
    }

    public class GUISkin : Object
    {
        public GUIStyle button = new GUIStyle(), label = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle(), verticalScrollbarThumb = new GUIStyle();
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static readonly List<string> clicks = new List<string>();
        static readonly Queue<float> sliders = new Queue<float>();
        static readonly Queue<string> texts = new Queue<string>();
        static readonly List<string> drawnNow = new List<string>();
        static int drawnFrame = -1;

        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();

        /// <summary>Stand-in only: the next Button drawn with this label returns true, once.</summary>
        public static void QueueClick(string label) { clicks.Add(label); }
        /// <summary>Stand-in only: the next slider drawn returns this value, once.</summary>
        public static void QueueSlider(float value) { sliders.Enqueue(value); }
        /// <summary>Stand-in only: the next text field drawn returns this text, once, as typed into it.</summary>
        public static void QueueText(string text) { texts.Enqueue(text); }
        /// <summary>Stand-in only: drops queued clicks, slider values and texts that no control took.</summary>
        public static void ClearQueue() { clicks.Clear(); sliders.Clear(); texts.Clear(); }
        /// <summary>Stand-in only: the labels and buttons drawn in the current frame, in order.</summary>
        public static IList<string> drawn { get { Frame(); return drawnNow.AsReadOnly(); } }

        static void Frame() { if (drawnFrame != Time.frameCount) { drawnFrame = Time.frameCount; drawnNow.Clear(); } }
        internal static void Draw(string kind, string text) { Frame(); drawnNow.Add(kind + ": " + text); }
        internal static bool Clicked(string text) { Draw("button", text); return clicks.Remove(text ?? ""); }
        internal static float Slide(float value, float a, float b)
        {
            Draw("slider", value.ToString());
            return sliders.Count > 0 ? Mathf.Clamp(sliders.Dequeue(), Mathf.Min(a, b), Mathf.Max(a, b)) : value;
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(content.text); }
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return Slide(value, topValue, bottomValue); }
        /// <summary>Runs the window's function at once, as its contents are laid out.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
        public static void EndScrollView() { }

        internal static string Field(string text)
        {
            if (texts.Count > 0) text = texts.Dequeue();
            Draw("field", text);
            return text;
        }
    }

    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw("label", text); }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }
        public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Field(text); }
    }
}

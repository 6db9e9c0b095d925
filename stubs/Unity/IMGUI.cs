// Stands in for Unity's IMGUI as a text renderer. During OnGUI each label, button, text field and
// slider adds to the frame's text, one line per control or per horizontal group. Buttons, fields
// and sliders are numbered in draw order; the host clicks button N, or sets field or slider N,
// for the next OnGUI pass, where that call returns it. Styles and layout only keep their values.
using System.Globalization;
using System.Text;

namespace UnityEngine;

public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

public class GUIStyleState
{
    public Texture2D background;
    public Color textColor;
}

public class GUIStyle
{
    public GUIStyleState normal = new(), hover = new(), active = new();
    public RectOffset padding, margin;
    public int fontSize;
    public FontStyle fontStyle;
    public TextAnchor alignment;
    public bool wordWrap;
    public float fixedWidth, fixedHeight;
    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { }
}

public class GUISkin
{
    public GUIStyle box = new(), label = new(), button = new();
}

public class GUIContent
{
    public static GUIContent none { get; } = new();
}

public class GUILayoutOption { }

public static class GUI
{
    public static GUISkin skin { get; } = new();
    public static void Box(Rect position, GUIContent content, GUIStyle style) { }
}

public static class GUILayout
{
    private static readonly StringBuilder frame = new();
    private static string row;
    private static int depth, control, click = -1, setControl = -1;
    private static string setValue;

    // The text of the last OnGUI pass.
    public static string LastFrame { get; private set; } = "";
    public static void Click(int n) => click = n;
    public static void Set(int n, string value) { setControl = n; setValue = value; }

    internal static void BeginFrame() { frame.Clear(); control = 0; }
    internal static void EndFrame() { LastFrame = frame.ToString(); click = setControl = -1; }

    private static void Add(string text)
    {
        if (depth > 0) row = row == null ? text : row + "  " + text;
        else frame.AppendLine(text);
    }

    public static GUILayoutOption Width(float width) => new();
    public static GUILayoutOption Height(float height) => new();
    public static void BeginHorizontal(params GUILayoutOption[] options) => depth++;
    public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => depth++;

    public static void EndHorizontal()
    {
        if (--depth > 0 || row == null) return;
        frame.AppendLine(row);
        row = null;
    }

    public static void BeginVertical(params GUILayoutOption[] options) { }
    public static void EndVertical() { }
    public static void BeginArea(Rect screenRect) { }
    public static void EndArea() { }
    public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;
    public static void EndScrollView() { }
    public static void Space(float pixels) { }
    public static void FlexibleSpace() { }
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Add(text);

    public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        Add($"[{++control}] {text}");
        return control == click;
    }

    public static string TextField(string text, params GUILayoutOption[] options)
    {
        if (++control == setControl) text = setValue;
        Add($"[{control}] \"{text}\"");
        return text;
    }

    public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
    {
        if (++control == setControl && float.TryParse(setValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            value = Mathf.Clamp(v, leftValue, rightValue);
        Add(string.Format(CultureInfo.InvariantCulture, "[{0}] {1}..{2}:", control, leftValue, rightValue));
        return value;
    }
}

// Stands in for Unity's plain value types and the engine parts the plugin sets: lights, cameras,
// renderers, sound, textures, quality settings, screen, cursor and application state.
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2 { public float x, y; public static Vector2 zero => default; }
public struct Vector3 { public float x, y, z; public static Vector3 zero => default; }

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public class RectOffset
{
    public int left, right, top, bottom;
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public static class ColorUtility
{
    // Reads #RRGGBB or #RRGGBBAA.
    public static bool TryParseHtmlString(string htmlString, out Color color)
    {
        color = default;
        var s = htmlString?.TrimStart('#') ?? "";
        // Here six or eight hex digits pass, with or without the '#'. Unity also reads #RGB, #RGBA
        // and color names such as red, and treats text without a '#' as a name.
        if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return false;
        if (s.Length == 6) v = (v << 8) | 0xFF;
        color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
        return true;
    }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), 1E-45f * 8f);
    public static float Round(float f) => (float)Math.Round(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static int Max(int a, int b) => Math.Max(a, b);
}

public enum LightType { Spot, Directional, Point }
public enum LightShadows { None, Hard, Soft }

public class Light : Behaviour
{
    public LightType type { get; set; }
    public LightShadows shadows { get; set; }
    public Color color { get; set; }
}

public class Camera : Behaviour
{
    public RenderTexture targetTexture { get; set; }
    public float fieldOfView { get; set; } = 60f;
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
}

public class ParticleSystemRenderer : Renderer { }

public class AudioClip : Object { }

// Sound has no device here: a played clip is only counted.
public class AudioSource : Behaviour
{
    public int played;
    public void PlayOneShot(AudioClip clip, float volumeScale) => played++;
}

public class Animator : Behaviour
{
    /// <summary>
    /// The call is ignored here, whereas Unity's Animator stores the parameter.
    /// </summary>
    public void SetBool(string name, bool value) { }
}

public enum FilterMode { Point, Bilinear, Trilinear }

public struct RenderTextureDescriptor
{
    public int width, height;
}

public class Texture : Object
{
    public int width { get; set; }
    public int height { get; set; }
    public FilterMode filterMode { get; set; }
}

public class RenderTexture : Texture
{
    public bool created;
    public RenderTexture(RenderTextureDescriptor desc) { width = desc.width; height = desc.height; }
    public RenderTextureDescriptor descriptor => new() { width = width, height = height };
    public bool Create() => created = true;
    public void Release() => created = false;
}

// Pixels go to no GPU here; a texture keeps only its size.
public class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public void SetPixel(int x, int y, Color color) { }
    public void Apply() { }
}

public enum AnisotropicFiltering { Disable, Enable, ForceEnable }

public static class QualitySettings
{
    public static int globalTextureMipmapLimit { get; set; }
    public static float lodBias { get; set; } = 1f;
    public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
}

public static class Screen
{
    /// <summary>
    /// The size is fixed at 1920 by 1080 here, where Unity reports the current window size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    /// <summary>
    /// The cursor starts Locked here, but Unity's cursor starts as None.
    /// </summary>
    public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
    public static bool visible { get; set; }
}

public static class Application
{
    /// <summary>
    /// This is always true here, while Unity reports whether the player window has focus.
    /// </summary>
    public static bool isFocused => true;
}

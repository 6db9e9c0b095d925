/*
 * Maps configured key names to Input System keys and reads the current keyboard. Resolve parses a
 * name case-insensitively and caches the result, including Key.None for unknown names, and
 * Pressed, AnyPressed and Pretty all build on it.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace LethalValrorenQOL.Features;

public static class KeyInput
{
    private static readonly Dictionary<string, Key> cache = new();

    public static Key Resolve(string name)
    {
        if (string.IsNullOrEmpty(name) || name == "None")
            return Key.None;
        if (cache.TryGetValue(name, out var k))
            return k;
        // A name that fails to parse is cached as Key.None, so it is not parsed again.
        k = System.Enum.TryParse(name, true, out Key parsed) ? parsed : Key.None;
        cache[name] = k;
        return k;
    }

    public static bool Pressed(ConfigEntry<string> bind)
    {
        var kb = Keyboard.current;
        if (kb == null)
            return false;
        var key = Resolve(bind.Value);
        return key != Key.None && kb[key].wasPressedThisFrame;
    }

    public static Key AnyPressed()
    {
        var kb = Keyboard.current;
        if (kb == null || !kb.anyKey.wasPressedThisFrame)
            return Key.None;
        // Returns the first key in allKeys order that went down this frame; the anyKey check skips
        // the loop on quiet frames.
        foreach (var ctl in kb.allKeys)
            if (ctl.wasPressedThisFrame)
                return ctl.keyCode;
        return Key.None;
    }

    public static string Pretty(string name)
    {
        var k = Resolve(name);
        if (k == Key.None)
            return "unbound";
        string s = k.ToString();
        // Example: "Digit1" is shown as "1" and "Numpad5" as "Num 5".
        if (s.StartsWith("Digit"))
            return s.Substring(5);
        if (s.StartsWith("Numpad"))
            return "Num " + s.Substring(6);
        return s;
    }
}

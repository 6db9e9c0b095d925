// Stands in for Unity's Input System: the keyboard, whose keys the host presses for one frame, and
// the game's input actions with their bindings and rebind overrides.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem;

public enum Key
{
    None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
    Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
    LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
    LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
    NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
    NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8,
    Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
}

public class ButtonControl
{
    internal Func<bool> pressed;
    public bool wasPressedThisFrame => pressed();
}

public class KeyControl : ButtonControl
{
    public Key keyCode { get; internal set; }
}

public class Keyboard
{
    public static Keyboard current { get; } = new();
    private readonly HashSet<Key> down = new();
    private readonly Dictionary<Key, KeyControl> keys = new();
    public ButtonControl anyKey { get; }
    public IEnumerable<KeyControl> allKeys => keys.Values;
    public KeyControl this[Key key] => keys[key];

    private Keyboard()
    {
        foreach (Key k in Enum.GetValues(typeof(Key)))
            if (k != Key.None) keys[k] = new KeyControl { keyCode = k, pressed = () => down.Contains(k) };
        anyKey = new ButtonControl { pressed = () => down.Count > 0 };
    }

    // The host presses a key; it counts as pressed until the frame ends.
    public void Press(Key key) => down.Add(key);
    internal void EndFrame() => down.Clear();
}

public struct InputBinding
{
    public string path { get; set; }
    public string overridePath { get; set; }
    public bool isComposite { get; set; }
    public string effectivePath => overridePath ?? path;
}

public class InputAction
{
    public string name { get; }
    private readonly InputBinding[] list;
    public IReadOnlyList<InputBinding> bindings => list;

    // A path without a <Device> part is a composite's header, such as "1DAxis".
    public InputAction(string name, params string[] paths)
    {
        this.name = name;
        list = paths.Select(p => new InputBinding { path = p, isComposite = !p.StartsWith("<") }).ToArray();
    }

    public void ApplyBindingOverride(int bindingIndex, string path) => list[bindingIndex].overridePath = path;
}

public class InputActionAsset
{
    private readonly InputAction[] actions;
    public InputActionAsset(params InputAction[] actions) => this.actions = actions;
    /// <summary>
    /// throwIfNotFound is ignored, so an unknown name gives null here; the Input System throws an
    /// ArgumentException when it is true.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
        actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
}

public static class InputSystem
{
    public static InputActionAsset actions { get; set; }
}

public static class InputControlPath
{
    [Flags]
    public enum HumanReadableStringOptions { None = 0, OmitDevice = 2 }

    // "<Device>/control" reads as "control [Device]", or "control" with OmitDevice.
    public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
    {
        int i = path.IndexOf(">/", StringComparison.Ordinal);
        if (i < 0) return path;
        string control = path.Substring(i + 2);
        // The control part is returned as written, such as "leftButton"; the Input System gives
        // the control's display name, such as "Left Button".
        return (options & HumanReadableStringOptions.OmitDevice) != 0 ? control : $"{control} [{path.Substring(1, i - 1)}]";
    }
}

/*
 * Rewrites bracketed key hints in HUD, hover, vote and build-mode text so they show the key or
 * button bound to each action. Each Harmony patch passes text to Replace, which picks a rule table
 * by context, finds tokens such as "[E]" and asks Display for the action's current binding;
 * Normalize then turns that binding path into a short label. The choice between keyboard/mouse and
 * gamepad labels is read from the local player's controller flag on each call. A token stays as
 * written whenever no rule, action or usable binding is found.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalValrorenQOL.Features;

[HarmonyPatch]
public static class ControlTips
{
    /// <summary>
    /// Captures the name inside brackets, allowing spaces around it and letters, digits or hyphens
    /// after the first letter; "[ r-trigger ]" yields "r-trigger", which Replace upper-cases to
    /// "R-TRIGGER".
    /// </summary>
    private static readonly Regex Token = new(@"\[\s*([A-Za-z][A-Za-z0-9-]*)\s*\]", RegexOptions.Compiled);
    /// <summary>
    /// Splits a plain path such as "&lt;Keyboard&gt;/q" into device "Keyboard" and control "q"; a
    /// path this pattern does not match goes to the generic readable-string step in Normalize.
    /// </summary>
    private static readonly Regex CtrlPath = new(@"^<([A-Za-z0-9]+)>/([A-Za-z0-9/]+)$", RegexOptions.Compiled);
    /// <summary>
    /// Matches the build tip's label followed by any one word in brackets, so the key the game
    /// wrote there does not matter.
    /// </summary>
    private static readonly Regex BuildConfirm = new(@"Confirm: \[\s*\w+\s*\]", RegexOptions.Compiled);
    private static readonly Regex BuildStore = new(@"Store: \[\s*\w+\s*\]", RegexOptions.Compiled);
    /// <summary>
    /// These two rules have no gamepad path because BuildTip returns before using them when a
    /// controller is active.
    /// </summary>
    private static readonly Rule ConfirmRule = new("ConfirmBuildMode", "<Keyboard>/v", null);
    private static readonly Rule StoreRule = new("Delete", "<Keyboard>/x", null);

    /// <summary>
    /// Each token maps to the action to look up plus a preferred keyboard/mouse path and gamepad
    /// path; the preferred path only picks among several bindings, so the label shows whatever the
    /// action is currently bound to.
    /// </summary>
    private static readonly Dictionary<string, Rule> LineRules = new()
    {
        ["G"] = new("Discard", "<Keyboard>/g", "<Gamepad>/buttonEast"),
        ["E"] = new("QEItemInteract", "<Keyboard>/e", "<Gamepad>/dpad/up"),
        ["Q"] = new("QEItemInteract", "<Keyboard>/q", "<Gamepad>/dpad/down"),
        ["LMB"] = new("Use", "<Mouse>/leftButton", "<Gamepad>/rightTrigger"),
        ["RMB"] = new("ActivateItem", "<Mouse>/leftButton", "<Gamepad>/rightTrigger"),
        ["TAB"] = new("UseUtilitySlot", "<Keyboard>/tab", "<Gamepad>/leftShoulder"),
        ["START"] = new("OpenMenu", "<Keyboard>/escape", "<Gamepad>/start"),
        ["R-TRIGGER"] = new("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
    };

    /// <summary>
    /// Hover prompts use their own table, so "[LMB]" on an interact prompt resolves through
    /// Interact, not Use.
    /// </summary>
    private static readonly Dictionary<string, Rule> HoverRules = new()
    {
        ["G"] = new("Discard", "<Keyboard>/g", "<Gamepad>/buttonEast"),
        ["E"] = new("Interact", "<Keyboard>/e", "<Gamepad>/buttonWest"),
        ["LMB"] = new("Interact", "<Keyboard>/e", "<Gamepad>/buttonWest"),
        ["RMB"] = new("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
        ["Q"] = new("QEItemInteract", "<Keyboard>/q", "<Gamepad>/dpad/down"),
        ["TAB"] = new("UseUtilitySlot", "<Keyboard>/tab", "<Gamepad>/leftShoulder"),
        ["START"] = new("OpenMenu", "<Keyboard>/escape", "<Gamepad>/start"),
        ["R-TRIGGER"] = new("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
    };

    /// <summary>
    /// Vote text only rewrites the scan tokens; every other bracketed word is kept.
    /// </summary>
    private static readonly Dictionary<string, Rule> VoteRules = new()
    {
        ["RMB"] = new("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
        ["R-TRIGGER"] = new("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
    };

    /// <summary>
    /// False when no round instance exists, so keyboard labels are used outside a round.
    /// </summary>
    private static bool Pad => StartOfRound.Instance != null && StartOfRound.Instance.localPlayerUsingController;

    private static readonly Dictionary<string, string> MouseNames = new()
    {
        ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB",
        ["forwardButton"] = "Mouse4", ["backButton"] = "Mouse5",
        ["scroll/up"] = "Scroll Up", ["scroll/down"] = "Scroll Down", ["scroll/y"] = "Scroll",
    };

    private static readonly Dictionary<string, string> KeyNames = new()
    {
        ["tab"] = "TAB", ["space"] = "SPACE", ["escape"] = "ESC", ["enter"] = "ENTER",
        ["leftShift"] = "LSHIFT", ["rightShift"] = "RSHIFT", ["leftCtrl"] = "LCTRL", ["rightCtrl"] = "RCTRL",
        ["leftAlt"] = "LALT", ["rightAlt"] = "RALT", ["upArrow"] = "UP", ["downArrow"] = "DOWN",
        ["leftArrow"] = "LEFT", ["rightArrow"] = "RIGHT", ["slash"] = "/", ["comma"] = ",",
        ["period"] = ".", ["semicolon"] = ";", ["quote"] = "'", ["backquote"] = "`", ["minus"] = "-",
        ["equals"] = "=", ["leftBracket"] = "[", ["rightBracket"] = "]", ["backslash"] = "\\",
        ["backspace"] = "BACKSPACE", ["capsLock"] = "CAPS", ["delete"] = "DEL",
        ["home"] = "HOME", ["end"] = "END", ["pageUp"] = "PGUP", ["pageDown"] = "PGDN", ["insert"] = "INS",
    };

    private static readonly Dictionary<string, string> PadNames = new()
    {
        ["buttonSouth"] = "A", ["buttonEast"] = "B", ["buttonWest"] = "X", ["buttonNorth"] = "Y",
        ["dpad/up"] = "D-pad up", ["dpad/down"] = "D-pad down", ["dpad/left"] = "D-pad left", ["dpad/right"] = "D-pad right",
        ["rightTrigger"] = "R-Trigger", ["leftTrigger"] = "L-Trigger",
        ["rightShoulder"] = "R-shoulder", ["leftShoulder"] = "L-shoulder",
        ["start"] = "Start", ["select"] = "Select", ["leftStickPress"] = "L-stick", ["rightStickPress"] = "R-stick",
    };

    /// <summary>
    /// Selects which rule table Replace uses.
    /// </summary>
    private enum Ctx { Line, Hover, Vote }
    /// <summary>
    /// Pad may be null, and then Display takes the first gamepad binding it finds.
    /// </summary>
    private class Rule
    {
        public string Action, Kbm, Pad;
        public Rule(string a, string k, string p) { Action = a; Kbm = k; Pad = p; }
    }

    private static string Replace(string text, Ctx ctx)
    {
        // Skips the regex when no bracket is present; null or empty text comes back unchanged.
        if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0) return text;
        var rules = ctx == Ctx.Vote ? VoteRules : ctx == Ctx.Hover ? HoverRules : LineRules;
        // Read once so every token in one string uses the same device kind.
        bool pad = Pad;
        return Token.Replace(text, m =>
        {
            // Upper-casing makes the lookup case-insensitive; an unknown name keeps the whole
            // original match, spacing included.
            if (!rules.TryGetValue(m.Groups[1].Value.ToUpperInvariant(), out var rule)) return m.Value;
            // A found label drops any inner spacing: "[ e ]" becomes "[F]" if Interact is rebound
            // to F.
            return Display(rule, pad) is { } disp ? $"[{disp}]" : m.Value;
        });
    }

    private static string Display(Rule rule, bool pad)
    {
        try
        {
            // The project-wide action set; a missing set or action yields null, leaving the token
            // as written.
            var act = InputSystem.actions?.FindAction(rule.Action);
            if (act == null) return null;
            string want = pad ? rule.Pad : rule.Kbm;
            InputBinding? best = null;
            foreach (var b in act.bindings)
            {
                // Composite parent entries are skipped; their part bindings are separate entries
                // and are still checked.
                if (b.isComposite) continue;
                string path = b.effectivePath;
                // effectivePath includes user overrides, so a rebind is what gets shown; empty or
                // disabled bindings are ignored.
                if (string.IsNullOrEmpty(path) || path == "[Disabled]") continue;
                // Only gamepad-prefixed paths count as pad, so mouse and keyboard bindings both
                // serve the keyboard side.
                bool isPad = path.StartsWith("<Gamepad>", StringComparison.OrdinalIgnoreCase);
                if (isPad != pad) continue;
                // The preferred path is compared with b.path, the path before overrides, so the
                // preferred slot still wins after a rebind while its new key is what Normalize
                // receives.
                if (want != null && string.Equals(b.path, want, StringComparison.OrdinalIgnoreCase)) { best = b; break; }
                // Otherwise the first binding of the right device kind is kept as the fallback.
                best ??= b;
            }
            // Example: Discard's "<Keyboard>/g" rebound to "<Keyboard>/h" gives effectivePath
            // "<Keyboard>/h" and the label "H".
            return best.HasValue ? Normalize(best.Value.effectivePath) : null;
        }
        catch { return null; }
    }

    private static string Normalize(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        var m = CtrlPath.Match(path);
        if (m.Success)
        {
            string dev = m.Groups[1].Value, ctrl = m.Groups[2].Value;
            switch (dev)
            {
                // A mouse control missing from the table gives null rather than a generic name.
                case "Mouse": return MouseNames.TryGetValue(ctrl, out var mn) ? mn : null;
                case "Keyboard":
                    if (KeyNames.TryGetValue(ctrl, out var kn)) return kn;
                    // A single-character key is upper-cased, "q" to "Q"; longer names not in
                    // KeyNames, such as "f1", give null.
                    return ctrl.Length == 1 ? ctrl.ToUpperInvariant() : null;
                case "Gamepad": return PadNames.TryGetValue(ctrl, out var pn) ? pn : null;
                default: break;
            }
        }
        // Reached for other devices or unmatched paths; the device part is left out of the text.
        var human = InputControlPath.ToHumanReadableString(path,
            InputControlPath.HumanReadableStringOptions.OmitDevice);
        return string.IsNullOrWhiteSpace(human) ? null : human.Trim();
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ChangeControlTipMultiple))]
    [HarmonyPrefix]
    private static void TipMulti(ref string[] allLines)
    {
        if (!Cfg.ControlTips.Value || allLines == null) return;
        // The caller's array is copied rather than edited, and the ref swap hands the copy to the
        // original method.
        var copy = (string[])allLines.Clone();
        for (int i = 0; i < copy.Length; i++) copy[i] = Replace(copy[i], Ctx.Line);
        allLines = copy;
    }

    // Runs after the original. Only index 0 (the held item line) is rewritten.
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ChangeControlTipMultiple))]
    [HarmonyPostfix]
    private static void TipMultiPost(bool holdingItem)
    {
        if (!Cfg.ControlTips.Value || !holdingItem) return;
        var lines = HUDManager.Instance?.controlTipLines;
        // Needs at least one tip line that exists before index 0 can be rewritten.
        if (lines == null || lines.Length == 0 || lines[0] == null) return;
        lines[0].text = Replace(lines[0].text, Ctx.Line);
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ChangeControlTip))]
    [HarmonyPrefix]
    private static void Tip(ref string changeTo)
    {
        // Single-line tips use the same line table as multi-line ones.
        if (Cfg.ControlTips.Value && changeTo != null) changeTo = Replace(changeTo, Ctx.Line);
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetHoverTipAndCurrentInteractTrigger))]
    [HarmonyPostfix]
    private static void Hover(PlayerControllerB __instance)
    {
        if (!Cfg.HoverTips.Value) return;
        var tip = __instance.cursorTip;
        // Returns early without touching tip.text when it holds no bracket.
        if (tip == null || string.IsNullOrEmpty(tip.text) || tip.text.IndexOf('[') < 0) return;
        tip.text = Replace(tip.text, Ctx.Hover);
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.Update))]
    [HarmonyPostfix]
    private static void HudUpdate(HUDManager __instance)
    {
        if (!Cfg.VotingTips.Value) return;
        // Runs every HUD frame; Fix writes only when the text actually changes.
        Fix(__instance.holdButtonToEndGameEarlyText, Ctx.Vote);
    }

    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.DisplaySpectatorVoteTip))]
    [HarmonyPostfix]
    private static void SpectatorTip(HUDManager __instance)
    {
        if (Cfg.VotingTips.Value) Fix(__instance.spectatorTipText, Ctx.Vote);
    }

    private static void Fix(TextMeshProUGUI t, Ctx c)
    {
        if (t == null || string.IsNullOrEmpty(t.text) || t.text.IndexOf('[') < 0) return;
        var next = Replace(t.text, c);
        // Unchanged text is not assigned again.
        if (next != t.text) t.text = next;
    }

    [HarmonyPatch(typeof(ShipBuildModeManager), nameof(ShipBuildModeManager.CreateGhostObjectAndHighlight))]
    [HarmonyPostfix]
    private static void BuildTip()
    {
        // Skipped with a controller, because both rules carry only keyboard paths.
        if (!Cfg.BuildModeTips.Value || Pad) return;
        var tip = HUDManager.Instance?.buildModeControlTip;
        if (tip == null || string.IsNullOrEmpty(tip.text)) return;
        string orig = tip.text;
        string text = orig;
        // Display is called with pad false; with Confirm bound to B, "Confirm: [V]" becomes
        // "Confirm: [B]".
        if (Display(ConfirmRule, false) is { } k1) text = BuildConfirm.Replace(text, $"Confirm: [{k1}]");
        if (Display(StoreRule, false) is { } k2) text = BuildStore.Replace(text, $"Store: [{k2}]");
        // The tip is assigned only when a replacement changed it.
        if (text != orig) tip.text = text;
    }

    [HarmonyPatch(typeof(IngamePlayerSettings), nameof(IngamePlayerSettings.UpdateGameToMatchSettings))]
    [HarmonyPostfix]
    private static void RefreshAfterRebind()
    {
        // After settings are applied, the held item is asked to set its control tips again so that
        // they are rebuilt with the current bindings.
        var p = StartOfRound.Instance?.localPlayerController;
        if (p != null && p.currentlyHeldObjectServer != null)
            p.currentlyHeldObjectServer.SetControlTipsForItem();
    }
}

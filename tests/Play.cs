using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalValrorenQOL;
using LethalValrorenQOL.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalValrorenClient.Tests;

// Plays the host's part as example/ does: the plugin is loaded once per process, each test lands
// a fresh ship with every setting at its default and acts as the player.
public static class Play
{
    static Play() => Chainloader.Load(typeof(Plugin));

    public static PlayerControllerB Land(bool host = true)
    {
        foreach (var f in typeof(Cfg).GetFields())
        {
            dynamic entry = f.GetValue(null);
            entry.Value = entry.DefaultValue;
        }
        if (SettingsPanel.Open) SettingsPanel.Toggle();
        Scene.Land(host);
        Frames(1);
        ShipTerminal.QuitTerminal();
        return GameNetworkManager.Instance.localPlayerController;
    }

    // The Fog of each global volume: the main volume, then the status volume.
    public static Fog[] GlobalFog() =>
        Object.FindObjectsOfType<Volume>().Select(v => { v.sharedProfile.TryGet<Fog>(out var f); return f; }).ToArray();

    public static Terminal ShipTerminal => Object.FindObjectOfType<Terminal>();
    public static string Tip(int line) => HUDManager.Instance.controlTipLines[line].text;

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    public static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Frames(1);
    }

    public static string Type(string line)
    {
        ShipTerminal.Submit(line);
        Frames(1);
        return ShipTerminal.screenText.text;
    }

    // Clicks the menu control on the line that shows the label, or sets it to a value.
    public static void Gui(string label, string value = null)
    {
        var line = GUILayout.LastFrame.Split('\n').First(l => l.Contains(label));
        var m = Regex.Match(line, $@"\[(\d+)\] {Regex.Escape(label)}");
        int n = int.Parse((m.Success ? m : Regex.Match(line, @"\[(\d+)\]")).Groups[1].Value);
        if (value == null) GUILayout.Click(n);
        else GUILayout.Set(n, value);
        Frames(1);
    }
}

/*
 * Declares every BepInEx configuration entry the plugin uses and binds them all in one pass. On
 * load, the plugin registers Harmony patches and attaches its feature components to one
 * persistent, hidden GameObject. Every Cfg field is null until Cfg.Bind runs, so Awake binds
 * first, before any patching or component setup. Anything that reads a Cfg value, such as the
 * closing log line, must come after that. The entries sit in the Controls, Keys, ControlTips,
 * Visuals, Graphics, Selling and Fog sections of the plugin's config file.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Runtime.CompilerServices;
using LethalValrorenQOL.Features;
using UnityEngine;

namespace LethalValrorenQOL;

/// <summary>
/// Static holder for all config entries, shared by reference with any code that reads them; the
/// field layout here does not decide the config sections, because each Bind call names its own
/// section.
/// </summary>
public static class Cfg
{
    // Controls
    public static ConfigEntry<bool> SlotHotkeys, FlashlightToggle;
    /// <summary>
    /// Keys are stored as plain strings, with defaults such as "Digit1" and "F", and are not parsed
    /// here.
    /// </summary>
    public static ConfigEntry<string> KeySlot1, KeySlot2, KeySlot3, KeySlot4, KeyFlashlight, KeyMenu;

    public static ConfigEntry<bool> ControlTips, HoverTips, VotingTips, BuildModeTips;

    // Visuals / performance
    public static ConfigEntry<bool> DisableOutline, DisableFog, DisableHelmet, DisableHud;

    // Graphics
    public static ConfigEntry<bool> GraphicsEnabled;
    /// <summary>
    /// Float entries carry an AcceptableValueRange, so BepInEx clamps out-of-range values; for
    /// example, a ResolutionScale of 8 in the file is read as 4.
    /// </summary>
    public static ConfigEntry<float> ResolutionScale, LodBias;
    public static ConfigEntry<int> AntiAliasing, TextureQuality, Anisotropic, FovOffset;

    // Selling
    public static ConfigEntry<bool> SellCommands, SellShowItems;
    /// <summary>
    /// One comma-separated string; the default is empty.
    /// </summary>
    public static ConfigEntry<string> DontSellList;

    // Fog
    public static ConfigEntry<int> AmbientFogMode, InteriorFogMode, WeatherFogMode;
    public static ConfigEntry<float> AmbientFogDistance, InteriorFogThinness, WeatherFogThinness, InteriorFogAlpha;
    public static ConfigEntry<bool> InteriorFogCustomDensity, InteriorFogCustomColor, WeatherFogCustomDensity;
    /// <summary>
    /// Colour is kept as a hex text string, default "#261710"; it is not validated here.
    /// </summary>
    public static ConfigEntry<string> InteriorFogColor;

    public static ConfigEntry<bool> NightVision, ClearView;
    public static ConfigEntry<float> NightVisionStrength;

    /// <summary>
    /// Each Bind call registers a section/key pair and returns its entry, taking the value already
    /// saved in the file if there is one, otherwise the default given here.
    /// </summary>
    public static void Bind(ConfigFile c)
    {
        SlotHotkeys     = c.Bind("Controls", "SlotHotkeys", true, "Number keys jump straight to item slots.");
        FlashlightToggle= c.Bind("Controls", "FlashlightToggle", true, "Toggle a pocketed flashlight with a key.");
        // Key binds go in a "Keys" section separate from the "Controls" toggles, and only the
        // first key entry carries a description.
        KeySlot1        = c.Bind("Keys", "Slot1", "Digit1", "Unity InputSystem Key name. Rebind in the F12 menu.");
        KeySlot2        = c.Bind("Keys", "Slot2", "Digit2", "");
        KeySlot3        = c.Bind("Keys", "Slot3", "Digit3", "");
        KeySlot4        = c.Bind("Keys", "Slot4", "Digit4", "");
        KeyFlashlight   = c.Bind("Keys", "Flashlight", "F", "");
        KeyMenu         = c.Bind("Keys", "Menu", "F12", "Opens the LethalValrorenClient menu.");

        ControlTips  = c.Bind("ControlTips", "ControlTipLines", true,
            "Bottom-left control tips show your real binds.");
        HoverTips    = c.Bind("ControlTips", "HoverPrompts", true,
            "Crosshair prompts (Grab : [E]) show your real binds.");
        VotingTips   = c.Bind("ControlTips", "VotingTips", true,
            "Leave-early / spectator vote prompts show your real binds.");
        BuildModeTips= c.Bind("ControlTips", "BuildModeTip", true,
            "Ship build-mode prompt shows your real binds.");

        // DisableFog lives in the Visuals section, apart from the finer-grained Fog section
        // entries.
        DisableOutline = c.Bind("Visuals", "DisableOutline", false,
            "Remove the item/player outline custom pass.");
        DisableFog     = c.Bind("Visuals", "DisableFog", false,
            "Disable the main post-processing volume (fog, grain, etc.).");
        DisableHelmet  = c.Bind("Visuals", "DisableHelmet", false,
            "Hide the helmet visor model.");
        DisableHud     = c.Bind("Visuals", "DisableHud", false,
            "Hide inventory, sprint meter, battery, weight and quota HUD.");

        GraphicsEnabled = c.Bind("Graphics", "Enabled", true, "Apply the graphics settings below.");
        ResolutionScale = c.Bind("Graphics", "ResolutionScale", 1f,
            new ConfigDescription("Internal render resolution multiplier. Vanilla is 1 (860x520).",
                new AcceptableValueRange<float>(0.5f, 4f)));
        // Integer range 0 to 3 also bounds the index used for the anti-aliasing choice listed in
        // the description.
        AntiAliasing    = c.Bind("Graphics", "AntiAliasing", 0,
            new ConfigDescription("0 None, 1 FXAA, 2 TAA, 3 SMAA.", new AcceptableValueRange<int>(0, 3)));
        TextureQuality  = c.Bind("Graphics", "TextureQuality", 0,
            new ConfigDescription("Mipmap limit. 0 full res, 3 lowest.", new AcceptableValueRange<int>(0, 3)));
        LodBias         = c.Bind("Graphics", "LodBias", 1f,
            new ConfigDescription("Level-of-detail bias. Higher keeps detail further away.",
                new AcceptableValueRange<float>(0.5f, 4f)));
        Anisotropic     = c.Bind("Graphics", "Anisotropic", 0,
            new ConfigDescription("0 game default, 1 disable, 2 force on.", new AcceptableValueRange<int>(0, 2)));
        FovOffset       = c.Bind("Graphics", "FovOffset", 0,
            new ConfigDescription("Added to the camera field of view.", new AcceptableValueRange<int>(-10, 30)));

        SellCommands  = c.Bind("Selling", "Enabled", true, "Terminal commands: sell <amount>, sell quota, sell all.");
        SellShowItems = c.Bind("Selling", "ShowFoundItems", true, "List the items that will be sold before confirming.");
        DontSellList  = c.Bind("Selling", "DontSell", "", "Comma-separated item names never to auto-sell.");

        AmbientFogMode = c.Bind("Fog", "AmbientMode", 0,
            new ConfigDescription("Moon-wide sky/atmosphere fog on global volumes. 0 vanilla, 1 off, 2 custom distance.", new AcceptableValueRange<int>(0, 2)));
        AmbientFogDistance = c.Bind("Fog", "AmbientDistance", 2f,
            new ConfigDescription("Custom mode: multiplier on fog view distance.", new AcceptableValueRange<float>(0.25f, 10f)));

        InteriorFogMode = c.Bind("Fog", "InteriorMode", 0,
            new ConfigDescription("Facility fog. 0 vanilla (random chance), 1 off, 2 always on.", new AcceptableValueRange<int>(0, 2)));
        InteriorFogCustomDensity = c.Bind("Fog", "InteriorCustomDensity", false, "Override interior fog thinness.");
        InteriorFogThinness = c.Bind("Fog", "InteriorThinness", 5f,
            new ConfigDescription("Interior fog mean free path. Higher = thinner. Vanilla ~5.", new AcceptableValueRange<float>(1f, 40f)));
        InteriorFogCustomColor = c.Bind("Fog", "InteriorCustomColor", false, "Override interior fog colour.");
        InteriorFogColor = c.Bind("Fog", "InteriorColor", "#261710", "Interior fog colour (hex).");
        InteriorFogAlpha = c.Bind("Fog", "InteriorAlpha", 1f,
            new ConfigDescription("Interior fog opacity.", new AcceptableValueRange<float>(0f, 1f)));

        WeatherFogMode = c.Bind("Fog", "WeatherMode", 0,
            new ConfigDescription("Foggy-weather fog. 0 vanilla, 1 off.", new AcceptableValueRange<int>(0, 1)));
        WeatherFogCustomDensity = c.Bind("Fog", "WeatherCustomDensity", false, "Override foggy-weather thinness.");
        WeatherFogThinness = c.Bind("Fog", "WeatherThinness", 10f,
            new ConfigDescription("Foggy weather mean free path. Higher = thinner.", new AcceptableValueRange<float>(1f, 60f)));

        // Bound in the Visuals section under the key "NightVisionLux" (for the strength entry
        // below), so file keys do not always match field names.
        NightVision = c.Bind("Visuals", "NightVision", false,
            "See in the dark: adds a shadowless light that follows your view. Only you see it.");
        NightVisionStrength = c.Bind("Visuals", "NightVisionLux", 5f,
            new ConfigDescription("Night vision brightness in lux.", new AcceptableValueRange<float>(0.5f, 50f)));

        // Bound last and placed in the Fog section, although its field is declared beside
        // NightVision.
        ClearView = c.Bind("Fog", "ClearView", false,
            "One switch: removes all fog (sky, interior, weather) and hides rain/storm/dust weather visuals. Overrides the fog modes.");
    }
}

/// <summary>
/// The soft dependency lets this plugin load without the server plugin; when that plugin is
/// present, BepInEx loads it first.
/// </summary>
[BepInPlugin(GUID, NAME, VERSION)]
[BepInDependency("valvoto.LethalValrorenServer", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string GUID = "valvoto.LethalValrorenClient";
    public const string NAME = "LethalValrorenClient";
    public const string VERSION = "2.5.1";

    internal static BepInEx.Logging.ManualLogSource Log;
    internal static Plugin Instance;

    /// <summary>
    /// Null-conditional, so this writes the config file only once Instance has been assigned.
    /// </summary>
    public static void SaveConfig() => Instance?.Config.Save();

    /// <summary>
    /// Instance stays null until Awake runs, so SaveConfig does nothing if it is called
    /// before this plugin has loaded.
    /// </summary>
    void Awake()
    {
        // Instance and Log are assigned before anything else so that code run during the rest of
        // Awake can already use them.
        Instance = this;
        Log = Logger;
        // Must precede the patches and components below, because the Cfg fields stay null until
        // this runs.
        Cfg.Bind(Config);

        // The Harmony ID is the plugin GUID. PatchAll(Type) applies only the patch attributes on
        // the given class, so a patch class left out of this list is never applied.
        var h = new Harmony(GUID);
        h.PatchAll(typeof(FlashlightToggle));
        h.PatchAll(typeof(ControlTips));
        h.PatchAll(typeof(GraphicsTweaks));
        h.PatchAll(typeof(SellCommands));
        // Fog patches live in a nested Patches type, while FogControl itself is added as a
        // component further down.
        h.PatchAll(typeof(FogControl.Patches));
        h.PatchAll(typeof(NightVision));

        // One GameObject hosts all runtime components. DontDestroyOnLoad keeps it alive across
        // scene changes, and HideAndDontSave keeps it out of the hierarchy and out of scene saves.
        var go = new GameObject(NAME);
        Object.DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        go.AddComponent<SlotHotkeys>();
        go.AddComponent<Visuals>();
        go.AddComponent<FogControl>();
        // NightVision is both patched above and attached here as a component.
        go.AddComponent<NightVision>();
        go.AddComponent<UI.SettingsPanel>();

        // The menu key is shown as its formatted name, and the message also reports whether the
        // server mod is present.
        Log.LogInfo($"{NAME} {VERSION} loaded. Press {KeyInput.Pretty(Cfg.KeyMenu.Value)} for the menu. " +
                    $"Server mod installed: {LobbyBridge.Installed}");
    }
}

// The host's part: loads the plugins as BepInEx does, lands the ship at the Company, then turns
// each typed line into the player's action, runs a frame and prints what the player sees.
using System;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalValrorenQOL;
using LethalValrorenQOL.Lobby;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

// Invariant culture keeps printed floats and parsed numbers using a dot whatever the machine's
// locale.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// Load runs each plugin's Awake at once, so with --server ServerPlugin wakes before Plugin.
if (args.Contains("--server")) Chainloader.Load(typeof(ServerPlugin));
Chainloader.Load(typeof(Plugin));
// The plugins' object is kept with DontDestroyOnLoad, so Land's scene clear spares them; the
// player hosts unless --client is given.
Scene.Land(!args.Contains("--client"));
// One frame runs the Start of each active behaviour before the first command.
Engine.Frame();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splits into the command word and the rest, spaces kept: "type buy shovel" gives ["type",
    // "buy shovel"].
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string arg = words.Length > 1 ? words[1].Trim() : "";
    var player = GameNetworkManager.Instance.localPlayerController;
    var terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
    // One frame per command unless 'frames N' sets it; 'frames 0' runs none and only reprints the
    // menu.
    int frames = 1;
    switch (words[0].ToLowerInvariant())
    {
        // The key counts as down only in the first frame run, since each frame clears the
        // keyboard.
        case "press" when Enum.TryParse(arg, true, out Key key) && key != Key.None:
            Keyboard.current.Press(key);
            break;
        case "type":
            terminal.Submit(arg);
            Console.Write(terminal.screenText.text);
            break;
        case "quit":
            terminal.QuitTerminal();
            break;
        case "gui":
            var g = arg.Split(' ', 2);
            // A non-numeric N jumps to the default message; a value after N goes to Set, a bare N
            // to Click.
            if (!int.TryParse(g[0], out int n)) goto default;
            if (g.Length > 1) GUILayout.Set(n, g[1]);
            else GUILayout.Click(n);
            break;
        case "frames" when int.TryParse(arg, out frames) && frames >= 0:
            break;
        // Needs exactly two words and an action the asset finds.
        case "rebind" when arg.Split(' ') is { Length: 2 } r && InputSystem.actions.FindAction(r[0]) != null:
            IngamePlayerSettings.Instance.RebindKey(r[0], r[1]);
            break;
        case "build":
            ShipBuildModeManager.Instance.CreateGhostObjectAndHighlight();
            break;
        case "die":
            player.KillPlayer(Vector3.zero);
            break;
        case "show":
            Show(player);
            break;
        // continue skips the frames, so an unknown command does not advance the game.
        default:
            Console.WriteLine("Not understood. Commands: press KEY, type TEXT, quit, gui N [VALUE], frames N, rebind ACTION PATH, build, die, show");
            continue;
    }
    for (int i = 0; i < frames; i++) Engine.Frame();
    // Only the menu held after the last frame prints, and nothing when it is empty.
    if (GUILayout.LastFrame != "") Console.Write("---- menu ----\n" + GUILayout.LastFrame);
}

// Null, destroyed or disabled all read 'off'.
static string On(Behaviour b) => b != null && b.enabled ? "on" : "off";
// Find skips inactive objects, so a deactivated part reads 'hidden'.
static string Shown(string name) => GameObject.Find(name) != null ? "shown" : "hidden";

static void Show(PlayerControllerB p)
{
    var hud = HUDManager.Instance;
    var round = StartOfRound.Instance;
    Console.WriteLine("tips: " + string.Join(" | ", hud.controlTipLines.Select(t => t.text).Where(s => s != "")));
    Console.WriteLine($"hover: {p.cursorTip.text}");
    Console.WriteLine($"vote: {hud.holdButtonToEndGameEarlyText.text}");
    Console.WriteLine($"spectator vote: {hud.spectatorTipText.text}");
    Console.WriteLine($"build: {hud.buildModeControlTip.text}");
    var held = p.currentlyHeldObjectServer;
    // Slots print counting from one, local and server slot side by side.
    Console.WriteLine($"slot: {p.currentItemSlot + 1} ({(held != null ? held.itemProperties.itemName : "empty")}), server slot: {p.serverItemSlot + 1}");
    // The first flashlight in the slots is used, held or not; 'remembered' reports whether
    // pocketedFlashlight is set.
    var fl = p.ItemSlots.OfType<FlashlightItem>().FirstOrDefault();
    Console.WriteLine($"flashlight: {(fl != null && fl.isBeingUsed ? "on" : "off")}, bulb {On(fl?.flashlightBulb)}, helmet light {On(p.helmetLight)}, remembered: {(p.pocketedFlashlight != null ? "yes" : "no")}");
    // Found by object name; a light on an inactive object is skipped and reads 'off'. 'aimed'
    // compares rotations exactly with the active camera.
    var nv = UnityEngine.Object.FindObjectsOfType<Light>().FirstOrDefault(l => l.gameObject.name == "ValrorenNightVision");
    Console.WriteLine("night vision: " + (nv != null && nv.enabled
        ? $"{nv.GetComponent<HDAdditionalLightData>().intensity} lux, aimed with the camera: {nv.transform.rotation.Equals(round.activeCamera.transform.rotation)}"
        : "off") + $"; game's light: you {On(p.nightVision)}, spectated {On(p.spectatedPlayerScript?.nightVision)}");
    // Inactive cameras count too; anti-aliasing is read from the first one found only.
    var cams = UnityEngine.Object.FindObjectsOfType<Camera>(true);
    var screen = hud.playerScreenTexture.texture;
    Console.WriteLine($"screen: {screen.width}x{screen.height}, cameras render into it: {cams.All(c => c.targetTexture == screen)}, AA {cams[0].GetComponent<HDAdditionalCameraData>().antialiasing}");
    Console.WriteLine($"quality: texture limit {QualitySettings.globalTextureMipmapLimit}, LOD bias {QualitySettings.lodBias}, anisotropic {QualitySettings.anisotropicFiltering}, FOV {p.gameplayCamera.fieldOfView:0.0}");
    // Only volumes whose profile holds Fog print, inactive included; 'on' needs the override
    // active and its enabled value set.
    foreach (var v in UnityEngine.Object.FindObjectsOfType<Volume>(true))
        if (v.sharedProfile.TryGet<Fog>(out var f))
            Console.WriteLine($"fog {v.gameObject.name}: {(f.active && f.enabled.value ? "on" : "off")}, distance {f.meanFreePath.value}");
    var indoor = RoundManager.Instance.indoorFog;
    var weather = TimeOfDay.Instance.foggyWeather;
    Console.WriteLine($"interior fog: {(indoor.gameObject.activeSelf ? "on" : "off")}, thinness {indoor.parameters.meanFreePath}, colour {indoor.parameters.albedo}");
    Console.WriteLine($"weather fog: {(weather.gameObject.activeSelf ? "on" : "off")}, thinness {weather.parameters.meanFreePath}");
    // Only the first weather effect is read; its mist is the first LocalVolumetricFog below it,
    // inactive included.
    var effect = TimeOfDay.Instance.effects[0].effectObject;
    Console.WriteLine($"weather visuals: particles {(effect.GetComponent<ParticleSystemRenderer>().enabled ? "on" : "off")}, mist {On(effect.GetComponentsInChildren<LocalVolumetricFog>(true)[0])}");
    // The outline is the first custom pass of the first CustomPassVolume found.
    Console.WriteLine($"post-processing: {(GameObject.Find("VolumeMain") != null ? "on" : "off")}, outline: {(UnityEngine.Object.FindObjectOfType<CustomPassVolume>().customPasses[0].enabled ? "on" : "off")}, helmet: {Shown("PlayerHUDHelmetModel")}, HUD: {Shown("Inventory")}");
    Console.WriteLine($"cursor: {Cursor.lockState}, visible {Cursor.visible}; look input {(p.disableLookInput ? "off" : "on")}");
    Console.WriteLine($"credits: {UnityEngine.Object.FindObjectOfType<Terminal>().groupCredits}, quota: {TimeOfDay.Instance.quotaFulfilled}/{TimeOfDay.Instance.profitQuota}");
}

/*
 * Runs every plugin feature the way a player would. Each test starts from Land, which returns the
 * local player, then acts through the statically imported Play helpers: it presses keys, works
 * settings-panel controls by their label text, steps frames and types terminal commands. It then
 * checks the objects, Cfg entries and config file that the feature changed. Cfg's bindings and the
 * loaded plugins are shared by all tests, so the two tests that rebind Cfg or load the server
 * plugin undo that in a finally block.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using LethalValrorenQOL;
using LethalValrorenQOL.Lobby;
using LethalValrorenQOL.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using static LethalValrorenClient.Tests.Play;

namespace LethalValrorenClient.Tests;

// One test for each feature, run from the plugin's own load as the player would run it.
public class FeatureTests
{
    /// <summary>
    /// The path is relative, so it resolves against the working directory the tests run in.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg");

    [Fact]
    public void LoadWritesEverySettingAndClampsASavedValue()
    {
        Land();
        var text = File.ReadAllText(ConfigPath);
        // GetFields returns Cfg's public fields, and GetValue(null) with the cast needs each to be
        // a static config entry. Splitting at every line that starts with '[' leaves pieces that
        // begin with a section name and ']'. So an entry passes only if its own section holds a
        // line that starts with its key and ' = '.
        foreach (var entry in typeof(Cfg).GetFields().Select(f => (ConfigEntryBase)f.GetValue(null)))
            Assert.Contains(Regex.Split(text, @"^\[", RegexOptions.Multiline),
                section => section.StartsWith(entry.Section + "]") && section.Contains($"\n{entry.Key} = "));

        // The next start reads the file back, and a value past its range comes back at its bound.
        File.WriteAllText(ConfigPath, Regex.Replace(text, @"ResolutionScale = \S+", "ResolutionScale = 9"));
        // The finally rebinds Cfg to the loaded plugin's own Config whether or not the assertion
        // holds, so later tests do not read the throwaway ConfigFile's entries.
        try
        {
            // A fresh ConfigFile on the same path rereads the edited text, so the 9 written must
            // come back as 4.
            Cfg.Bind(new ConfigFile(ConfigPath));
            Assert.Equal(4f, Cfg.ResolutionScale.Value);
        }
        finally { Cfg.Bind(Chainloader.PluginInfos[Plugin.GUID].Instance.Config); }
    }

    [Fact]
    public void MenuChangesSettingsAndCapturesKeys()
    {
        var p = Land();
        Press(Key.F12);
        Assert.True(SettingsPanel.Open);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(p.disableLookInput);
        // The second line of the last drawn frame is the tab row, and each tab name follows '] ',
        // so the regex yields the tabs in their drawn order.
        Assert.Equal(new[] { "Controls", "Visuals", "Fog", "Graphics", "Selling", "About" },
            Regex.Matches(GUILayout.LastFrame.Split('\n')[1], @"\] (\w+)").Select(m => m.Groups[1].Value));

        // Working a bind row starts key capture. The next key becomes the bind, as H does here.
        // Backspace clears the bind to None, and Escape ends capture with the bind still at
        // Digit2. The last label switches the slot hotkeys off.
        Gui("Flashlight  [");
        Press(Key.H);
        Gui("Item slot 1 ");
        Press(Key.Backspace);
        Gui("Item slot 2 ");
        Press(Key.Escape);
        Gui("Item slot hotkeys");
        Assert.Equal(("H", "None", "Digit2", false), (Cfg.KeyFlashlight.Value, Cfg.KeySlot1.Value, Cfg.KeySlot2.Value, Cfg.SlotHotkeys.Value));

        // Closing the panel relocks the cursor, returns look input and saves the config, so the
        // captured bind is already in the file.
        Press(Key.F12);
        Assert.False(SettingsPanel.Open);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(p.disableLookInput);
        Assert.Contains("Flashlight = H", File.ReadAllText(ConfigPath));
        Press(Key.H);
        Assert.True(((FlashlightItem)p.ItemSlots[0]).isBeingUsed);
    }

    [Fact]
    public void SlotHotkeyEquipsTheSlot()
    {
        var p = Land();
        Press(Key.Digit2);
        Assert.Equal((1, 1), (p.currentItemSlot, p.serverItemSlot));
        Assert.Equal("Drop Coffee mug : [G]", Tip(0));

        // Twenty frames pass first, so the slot cooldown cannot be why Digit1 is ignored; only the
        // open panel holds the slot at 1.
        Frames(20);
        Press(Key.F12);
        Press(Key.Digit1);
        Assert.Equal(1, p.currentItemSlot);
    }

    [Fact]
    public void FlashlightKeySwitchesTheLightInHandOrPocket()
    {
        var p = Land();
        var light = (FlashlightItem)p.ItemSlots[0];
        // The first F lights the held flashlight's bulb, and the second F turns it off. After
        // Digit2 moves to slot 1, F switches the pocketed flashlight on: the helmet light shines
        // while the bulb stays dark.
        Press(Key.F);
        Assert.True(light.flashlightBulb.enabled);
        Press(Key.F);
        Press(Key.Digit2);
        Press(Key.F);
        Assert.True(p.helmetLight.enabled && light.isBeingUsed && !light.flashlightBulb.enabled);

        p.KillPlayer(Vector3.zero);
        Assert.Null(p.pocketedFlashlight);
    }

    [Fact]
    public void ControlTipsShowTheRealBinds()
    {
        var p = Land();
        var settings = IngamePlayerSettings.Instance;
        // Binds are changed by action name and reach the tips after a frame. The mouse's left and
        // middle buttons are written LMB and MMB.
        settings.RebindKey("Discard", "<Keyboard>/h");
        settings.RebindKey("Interact", "<Keyboard>/f");
        settings.RebindKey("ConfirmBuildMode", "<Keyboard>/b");
        settings.RebindKey("PingScan", "<Mouse>/middleButton");
        Frames(1);
        // The ghost object brings up the build-mode tip, and death brings up the vote and
        // spectator tips.
        ShipBuildModeManager.Instance.CreateGhostObjectAndHighlight();
        p.KillPlayer(Vector3.zero);
        Frames(1);

        Assert.Equal(("Drop Flashlight : [H]", "Switch light : [LMB]"), (Tip(0), Tip(1)));
        Assert.Equal("Confirm: [B] | Rotate: [R] | Store: [X]", HUDManager.Instance.buildModeControlTip.text);
        Assert.Equal("Hold [MMB] to vote for the ship to leave early", HUDManager.Instance.holdButtonToEndGameEarlyText.text);
        Assert.Equal("Tell autopilot ship to leave early : [MMB] (Hold)", HUDManager.Instance.spectatorTipText.text);
        p.isPlayerDead = false;
        p.SetHoverTipAndCurrentInteractTrigger();
        Assert.Equal("Grab : [F]", p.cursorTip.text);
    }

    [Fact]
    public void VisualsSwitchesHideTheirPartAndBringItBack()
    {
        Land();
        Press(Key.F12);
        Gui("Visuals");
        var switches = new[] { "Disable outline pass", "Disable main post-processing volume", "Hide helmet visor", "Hide HUD" };
        // The outline switch is checked through the first custom pass rather than by a name, so
        // the four switches are checked against that pass plus four object names.
        var parts = new[] { "VolumeMain", "PlayerHUDHelmetModel", "Inventory", "ProfitQuota" };
        foreach (var label in switches)
            Gui(label);
        Frames(60);
        var outline = Object.FindObjectOfType<CustomPassVolume>().customPasses[0];
        Assert.False(outline.enabled);
        Assert.All(parts, n => Assert.Null(GameObject.Find(n)));

        // A second round of toggles must bring back exactly what the first round took away: the
        // same pass object and the same names.
        foreach (var label in switches)
            Gui(label);
        Frames(60);
        Assert.True(outline.enabled);
        Assert.All(parts, n => Assert.NotNull(GameObject.Find(n)));
    }

    [Fact]
    public void GraphicsFollowEachChange()
    {
        var p = Land();
        Press(Key.F12);
        Gui("Graphics");
        // Passing true includes inactive cameras. After every single change, each camera must
        // still render into the HUD's screen texture, so a texture rebuilt for a new scale has to
        // reach all of them.
        var cameras = Object.FindObjectsOfType<Camera>(true);
        foreach (var (label, value) in new[] { ("Resolution scale", "1.5"), ("Resolution scale", "2"), ("Anti-aliasing", "3"),
            ("Texture quality", "2"), ("LOD bias", "2"), ("Anisotropic filtering", "1"), ("FOV offset", "10") })
        {
            Gui(label, value);
            Frames(1);
            Assert.All(cameras, c => Assert.Same(HUDManager.Instance.playerScreenTexture.texture, c.targetTexture));
        }
        // Only the final values are checked. Anti-aliasing 3 selects the fourth AntialiasingMode
        // member, and texture quality 2 comes back as a mipmap limit of 2.
        Assert.Equal((1720, 1040), (cameras[0].targetTexture.width, cameras[0].targetTexture.height));
        Assert.Equal(HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntiAliasing, cameras[0].GetComponent<HDAdditionalCameraData>().antialiasing);
        Assert.Equal((2, 2f, AnisotropicFiltering.Disable), (QualitySettings.globalTextureMipmapLimit, QualitySettings.lodBias, QualitySettings.anisotropicFiltering));
        Frames(120);
        // The field of view is read only after 120 more frames and within 0.1, so a value that
        // settles over several frames still passes.
        Assert.Equal(76f, p.gameplayCamera.fieldOfView, 0.1f);
    }

    [Fact]
    public void ClearViewHidesAllFogAndBringsItBack()
    {
        Land();
        Press(Key.F12);
        Gui("Fog");
        // One press switches off the first global fog, the indoor fog, the foggy weather and the
        // first weather effect's particles, while the second global fog stays on. A second press
        // brings all of them back.
        Gui("CLEAR VIEW");
        Frames(60);
        var fog = GlobalFog();
        var effect = TimeOfDay.Instance.effects[0].effectObject;
        Assert.Equal(new[] { false, true }, fog.Select(f => f.enabled.value));
        Assert.False(RoundManager.Instance.indoorFog.gameObject.activeSelf || TimeOfDay.Instance.foggyWeather.gameObject.activeSelf);
        Assert.False(effect.GetComponent<ParticleSystemRenderer>().enabled);

        Gui("CLEAR VIEW");
        Frames(60);
        Assert.All(fog, f => Assert.True(f.enabled.value));
        Assert.True(RoundManager.Instance.indoorFog.gameObject.activeSelf && TimeOfDay.Instance.foggyWeather.gameObject.activeSelf);
        Assert.True(effect.GetComponent<ParticleSystemRenderer>().enabled);
    }

    [Fact]
    public void NightVisionLightsTheViewAndKeepsTheGamesLightOn()
    {
        var p = Land();
        Press(Key.F12);
        Gui("Visuals");
        Gui("Night vision");
        Gui("Brightness", "20");
        Frames(1);
        // The plugin's own light is found by its object name. Its intensity comes from the
        // Brightness value, and it turns with the gameplay camera.
        var light = Object.FindObjectsOfType<Light>().Single(l => l.gameObject.name == "ValrorenNightVision");
        Assert.True(light.enabled);
        Assert.Equal(20f, light.GetComponent<HDAdditionalLightData>().intensity);
        Assert.Equal(p.gameplayCamera.transform.rotation, light.transform.rotation);
        Assert.True(p.nightVision.enabled);

        // After death, the light follows the spectate camera, and the spectated player's night
        // vision is the one kept on.
        p.KillPlayer(Vector3.zero);
        Frames(1);
        Assert.True(p.spectatedPlayerScript.nightVision.enabled);
        Assert.Equal(StartOfRound.Instance.spectateCamera.transform.rotation, light.transform.rotation);
    }

    [Fact]
    public void HostSellsScrapAtTheTerminal()
    {
        Land();
        // The quote is green because $52 covers the 50 asked. After confirming, 40 frames let the
        // sale finish, raising the credits by 52 to 112 and the quota to 52.
        Assert.Contains("Found 2 items worth <color=green>$52</color>", Type("sell 50"));
        Assert.Contains("Selling 2 items for $52", Type("confirm"));
        Frames(40);
        Assert.Equal((112, 52), (ShipTerminal.groupCredits, TimeOfDay.Instance.quotaFulfilled));
    }

    [Fact]
    public void ClientSellsThroughLethalValrorenServer()
    {
        // The server plugin gives the client a host side to sell through. The finally removes its
        // entry by GUID and destroys it, so later tests run without it.
        var server = Chainloader.Load(typeof(ServerPlugin));
        try
        {
            Land(host: false);
            Type("sell all");
            Assert.Contains("Selling 5 items for $140", Type("confirm"));
            Assert.Equal(200, ShipTerminal.groupCredits);

            Land(host: false);
            // A fresh client landing, with client selling turned off on the server, gets the
            // refusal instead of a quote.
            ValrorenNet.Instance.AllowClientSell.Value = false;
            Assert.Contains("The host has disabled client selling", Type("sell all"));
        }
        finally
        {
            Chainloader.PluginInfos.Remove("valvoto.LethalValrorenServer");
            Object.Destroy(server);
        }
    }
}

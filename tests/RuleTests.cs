/*
 * Pins down the rules under the features with edge-case inputs. It uses the same Play helpers as
 * the feature tests but sets scrap values, buying rates, binds and Cfg fog entries directly
 * instead of through the menu. A Harmony postfix, installed once by the static constructor, copies
 * the direction argument of every slot-switch server RPC into a shared static list. A test that
 * counts RPCs must therefore clear that list first.
 */
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using LethalValrorenQOL;
using LethalValrorenQOL.Features;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static LethalValrorenClient.Tests.Play;

namespace LethalValrorenClient.Tests;

// The rules that the features rest on, with their branches and error answers.
public class RuleTests
{
    private static readonly List<bool> slotRpcs = new();

    // Each server RPC moves one slot, so the direction shows only in the calls themselves.
    static RuleTests() => new Harmony("tests.slots").Patch(AccessTools.Method(typeof(PlayerControllerB), "SwitchItemSlotsServerRpc"),
        postfix: new HarmonyMethod(typeof(RuleTests), nameof(RecordSlotRpc)));

    /// <summary>
    /// Harmony fills forwardDirection from the patched method's argument of the same name, so the
    /// name must match; true means one slot forward.
    /// </summary>
    private static void RecordSlotRpc(bool forwardDirection) => slotRpcs.Add(forwardDirection);

    /// <summary>
    /// Elevator scrap comes first, then scrap under the AutoParentToShip object. The sell test
    /// indexes into this order.
    /// </summary>
    private static GrabbableObject[] ShipScrap() => StartOfRound.Instance.elevatorTransform.GetComponentsInChildren<GrabbableObject>()
        .Concat(Object.FindObjectOfType<AutoParentToShip>().GetComponentsInChildren<GrabbableObject>()).ToArray();

    [Fact]
    public void SellPicksTheSmallestSetAndTruncatesThePay()
    {
        Land();
        var scrap = ShipScrap(); // bell 40, ring 25, airhorn 60, bell 33, toy cube 18
        StartOfRound.Instance.companyBuyingRate = 1f;
        scrap[3].scrapValue = scrap[4].scrapValue = 0;
        // At a rate of 1 with the last two zeroed, the airhorn alone (60) or the bell plus the
        // ring (65) could cover 50, and the single item wins. For 500, all three make only $125,
        // which shows in red.
        var quote = Type("sell 50");
        Assert.Contains("Found 1 items worth <color=green>$60</color>", quote);
        Assert.Contains("Airhorn: $60", quote);
        Assert.Contains("Found 3 items worth <color=red>$125</color>", Type("sell 500"));

        // At 0.3, only the bell (100) keeps any value, so the pay is 100 × 0.3 truncated to 30,
        // and the credits end at 90.
        StartOfRound.Instance.companyBuyingRate = 0.3f;
        scrap[0].scrapValue = 100;
        scrap[1].scrapValue = scrap[2].scrapValue = 0;
        Assert.Contains("Selling 1 items for $30", Type("sell all") + Type("confirm"));
        Frames(40);
        Assert.Equal((90, 30), (ShipTerminal.groupCredits, TimeOfDay.Instance.quotaFulfilled));
    }

    [Fact]
    public void PendingSaleTakesPrefixesAndAnyOtherCommandCancelsIt()
    {
        Land();
        Type("sell 50");
        // A pending quote is cancelled by another command in any letter case. Afterwards, 'c'
        // alone is not taken as confirm while 'Conf' is, and a new sell replaces the quote.
        Assert.Contains("Sell request cancelled", Type("DE"));
        Type("sell 50");
        Assert.Contains("does not know the word \"moons\"", Type("moons"));
        Assert.Contains("does not know the word \"c\"", Type("c"));
        Type("sell 50");
        Assert.Contains("Found 1 items worth <color=green>$20</color>", Type("sell 20"));
        Assert.Contains("Selling 1 items for $20", Type("Conf"));

        Type("sell all");
        // With every item held, nothing is left to sell at confirm.
        foreach (var g in ShipScrap()) g.isHeld = true;
        Assert.Contains("Items are gone", Type("confirm"));
    }

    [Fact]
    public void SellAnswersEachError()
    {
        Land();
        // Negative or non-numeric amounts give the usage text. DontSellList names match after
        // trimming and ignoring case, and the blank entry is skipped.
        Assert.Contains("Usage:", Type("sell -5"));
        Assert.Contains("Usage:", Type("sell lots"));
        Cfg.DontSellList.Value = " brass BELL, ,ring,AIRHORN ,toy cube";
        Assert.Contains("No sellable scrap", Type("sell all"));
        Cfg.DontSellList.Value = " ring ";
        Assert.DoesNotContain("Ring", Type("sell list"));
        TimeOfDay.Instance.quotaFulfilled = 100;
        Assert.Contains("Quota already fulfilled", Type("sell quota"));
        StartOfRound.Instance.inShipPhase = true;
        Assert.Contains("You must be landed", Type("sell all"));

        // A client without the server plugin may still list the ship's scrap but not sell it.
        Land(host: false);
        Assert.Contains("Only the host can sell", Type("sell all"));
        Assert.Contains("Sellable scrap on ship: 5 items", Type("sell list"));
    }

    [Fact]
    public void SlotHotkeysTakeTheShorterWayAndWaitOutTheCooldown()
    {
        var p = Land();
        slotRpcs.Clear();
        Press(Key.Digit4); // 0 to 3: one step back
        Press(Key.Digit1); // within 0.3 s: ignored
        Assert.Equal(3, p.currentItemSlot);
        Frames(18);
        Press(Key.Digit1); // 3 to 0: one step forward
        Frames(20);
        Press(Key.Digit3); // 0 to 2: a tie goes forward
        // The list holds four RPCs. The first is one back for 0 to 3. The second is one forward
        // for 3 to 0 across the wrap. The last two are forward for 0 to 2, where both ways take
        // two steps.
        Assert.Equal(new[] { false, true, true, true }, slotRpcs);
        Assert.Equal((2, 2), (p.currentItemSlot, p.serverItemSlot));
    }

    [Fact]
    public void KeyNamesResolveIgnoringCaseAndReadPlainly()
    {
        // Resolve ignores case and gives Key.None for an unknown name. Pretty shortens names for
        // display and gives unbound for an unknown name.
        Assert.Equal(Key.Numpad5, KeyInput.Resolve("numPAD5"));
        Assert.Equal(Key.None, KeyInput.Resolve("Bogus"));
        Assert.Equal(("1", "Num 5", "unbound"), (KeyInput.Pretty("Digit1"), KeyInput.Pretty("numpad5"), KeyInput.Pretty("Bogus")));
    }

    [Fact]
    public void ControlTipsNameControlsAndKeepWhatTheyCannotBind()
    {
        var p = Land();
        var settings = IngamePlayerSettings.Instance;
        settings.RebindKey("QEItemInteract", "<Keyboard>/leftShift");
        Press(Key.Digit4);
        Assert.Equal("Wind up : [LSHIFT]", Tip(1));

        // An F1 bind and an empty Interact bind are not used in the tips, so the drop tip keeps
        // [G] and the grab tip keeps [E].
        settings.RebindKey("Discard", "<Keyboard>/f1");
        Frames(20);
        Press(Key.Digit2);
        Assert.Equal(("Drop Coffee mug : [G]", "Inspect : [Z]"), (Tip(0), Tip(1)));
        settings.RebindKey("Interact", "");
        Assert.Equal("Grab : [E]", p.cursorTip.text);

        // Moved to the gamepad, the bind leaves the keyboard side; a controller player sees the
        // gamepad side.
        settings.RebindKey("Discard", "<Gamepad>/buttonNorth");
        Assert.Equal("Drop Coffee mug : [G]", Tip(0));
        StartOfRound.Instance.localPlayerUsingController = true;
        settings.UpdateGameToMatchSettings();
        Frames(1);
        Assert.Equal(("Drop Coffee mug : [B]", "Grab : [X]"), (Tip(0), p.cursorTip.text));
    }

    [Fact]
    public void FogModesRestoreWhatTheyChangedWhenLeft()
    {
        Land();
        var fog = GlobalFog();
        var indoor = RoundManager.Instance.indoorFog;
        var weather = TimeOfDay.Instance.foggyWeather;
        var (indoorPath, indoorColour, weatherPath) = (indoor.parameters.meanFreePath, indoor.parameters.albedo, weather.parameters.meanFreePath);

        (Cfg.AmbientFogMode.Value, Cfg.AmbientFogDistance.Value) = (2, 1.5f);
        (Cfg.InteriorFogCustomDensity.Value, Cfg.InteriorFogThinness.Value) = (true, 20f);
        (Cfg.InteriorFogCustomColor.Value, Cfg.InteriorFogColor.Value, Cfg.InteriorFogAlpha.Value) = (true, "#00ff00", 0.5f);
        (Cfg.WeatherFogCustomDensity.Value, Cfg.WeatherFogThinness.Value) = (true, 30f);
        Frames(60);
        // Ambient mode 2 multiplies the first global fog's mean free path by the distance, 400 ×
        // 1.5 = 600, while the second stays at 300. The thinness values become the mean free paths
        // 20 and 30. #00ff00 parses with alpha 1, which the alpha setting replaces with 0.5.
        Assert.Equal(new[] { 600f, 300f }, fog.Select(f => f.meanFreePath.value));
        Assert.Equal((20f, new Color(0f, 1f, 0f, 0.5f), 30f), (indoor.parameters.meanFreePath, indoor.parameters.albedo, weather.parameters.meanFreePath));

        Cfg.AmbientFogMode.Value = Cfg.InteriorFogMode.Value = Cfg.WeatherFogMode.Value = 1;
        Frames(60);
        Assert.Equal(new[] { false, true }, fog.Select(f => f.enabled.value));
        Assert.False(indoor.gameObject.activeSelf || weather.gameObject.activeSelf);

        Cfg.AmbientFogMode.Value = Cfg.InteriorFogMode.Value = Cfg.WeatherFogMode.Value = 0;
        Cfg.InteriorFogCustomDensity.Value = Cfg.InteriorFogCustomColor.Value = Cfg.WeatherFogCustomDensity.Value = false;
        // Mode 0 with the custom switches off must hand back exactly what was changed, down to the
        // saved indoor and weather values.
        Frames(60);
        Assert.Equal(new[] { (true, 400f), (true, 300f) }, fog.Select(f => (f.enabled.value, f.meanFreePath.value)));
        Assert.True(indoor.gameObject.activeSelf && weather.gameObject.activeSelf);
        Assert.Equal((indoorPath, indoorColour, weatherPath), (indoor.parameters.meanFreePath, indoor.parameters.albedo, weather.parameters.meanFreePath));
    }
}

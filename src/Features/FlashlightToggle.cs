/*
 * Adds a key that toggles a flashlight while it is pocketed. Each frame on the owning,
 * player-controlled object it remembers the last flashlight held. When the configured key is
 * pressed, it uses that flashlight. If another item is in hand, the bulb is switched off and the
 * helmet light mirrors the state, which is sent to the server by RPC. The death postfix clears the
 * remembered flashlight.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace LethalValrorenQOL.Features;

[HarmonyPatch]
public static class FlashlightToggle
{
    // Drops the pocketed flashlight reference when the player dies.
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.KillPlayer))]
    [HarmonyPostfix]
    private static void Clear(PlayerControllerB __instance) => __instance.pocketedFlashlight = null;

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Update))]
    [HarmonyPostfix]
    private static void ReadInput(PlayerControllerB __instance)
    {
        var p = __instance;
        if (!Cfg.FlashlightToggle.Value) return;
        // On a host every object is server-side, so only the host's own player object passes the
        // server check.
        if (!((p.IsOwner && p.isPlayerControlled && (!p.IsServer || p.isHostPlayerObject)) || p.isTestingPlayer)) return;
        if (p.inTerminalMenu || p.isTypingChat || !Application.isFocused) return;

        // Holding a flashlight makes it the one a later key press toggles.
        if (p.currentlyHeldObjectServer is FlashlightItem && p.currentlyHeldObjectServer != p.pocketedFlashlight)
            p.pocketedFlashlight = p.currentlyHeldObjectServer;

        if (LethalValrorenQOL.UI.SettingsPanel.Open) return;
        // isHeld must still be true, so a dropped flashlight is not toggled.
        if (p.pocketedFlashlight is not FlashlightItem fl || !fl.isHeld) return;
        if (!KeyInput.Pressed(Cfg.KeyFlashlight)) return;

        // Failure must not leak as a raw .NET exception past this never-throwing boundary.
        try
        {
            fl.UseItemOnClient(true);
            // With the flashlight in hand, the use call alone is enough.
            if (p.currentlyHeldObjectServer is FlashlightItem) return;
            fl.flashlightBulbGlow.enabled = false;
            fl.flashlightBulb.enabled = false;
            // Read after the use call, so it is the new on/off state.
            bool on = fl.isBeingUsed;
            p.helmetLight.enabled = on;
            fl.usingPlayerHelmetLight = on;
            fl.PocketFlashlightServerRpc(on);
        }
        catch { }
    }
}

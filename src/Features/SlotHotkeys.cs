/*
 * Selects inventory slots 1–4 directly from configured hotkeys. Update polls the binds each frame
 * while the setting is on, the settings panel is closed and the window has focus. Select reaches
 * private PlayerControllerB members through reflection. It refuses while the player is busy or
 * within 0.3 s of the last switch, switches locally, then sends the one-slot server RPC as many
 * times as the shorter route needs.
 */
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace LethalValrorenQOL.Features;

public class SlotHotkeys : MonoBehaviour
{
    private static readonly MethodInfo SwitchToItemSlot = AccessTools.Method(typeof(PlayerControllerB), "SwitchToItemSlot");
    private static readonly MethodInfo SwitchItemSlotsServerRpc = AccessTools.Method(typeof(PlayerControllerB), "SwitchItemSlotsServerRpc");
    private static readonly FieldInfo TimeSinceSwitchingSlots = AccessTools.Field(typeof(PlayerControllerB), "timeSinceSwitchingSlots");
    private static readonly FieldInfo ThrowingObject = AccessTools.Field(typeof(PlayerControllerB), "throwingObject");

    private void Update()
    {
        if (!Cfg.SlotHotkeys.Value || LethalValrorenQOL.UI.SettingsPanel.Open || !Application.isFocused)
            return;
        // Only the first matching bind in this order acts in a given frame.
        if (KeyInput.Pressed(Cfg.KeySlot1))
            Select(0);
        else if (KeyInput.Pressed(Cfg.KeySlot2))
            Select(1);
        else if (KeyInput.Pressed(Cfg.KeySlot3))
            Select(2);
        else if (KeyInput.Pressed(Cfg.KeySlot4))
            Select(3);
    }

    private static void Select(int target)
    {
        var player = GameNetworkManager.Instance?.localPlayerController;
        if (player == null || target < 0 || target >= player.ItemSlots.Length)
            return;
        if ((!player.IsOwner || !player.isPlayerControlled || (player.IsServer && !player.isHostPlayerObject)) && !player.isTestingPlayer)
            return;
        if ((float)TimeSinceSwitchingSlots.GetValue(player) < 0.3f)
            return;
        if (player.isGrabbingObjectAnimation || player.quickMenuManager.isMenuOpen || player.inSpecialInteractAnimation
            || (bool)ThrowingObject.GetValue(player) || player.isTypingChat || player.twoHanded || player.activatingItem || player.inTerminalMenu)
            return;
        if (player.jetpackControls || player.disablingJetpackControls)
            if (player.currentlyHeldObjectServer != null && player.currentlyHeldObjectServer.itemProperties.itemId == 13)
                return;

        int cur = player.currentItemSlot;
        int num = player.ItemSlots.Length;
        if (cur == target)
            return;
        // Forward distance with wraparound: with 4 slots, current 3 and target 0, forward is 1 and
        // back is 3, so the switch takes one forward step; ties such as 0 to 2 go forward.
        int forward = ((target - cur) % num + num) % num;
        int back = num - forward;
        bool goForward = forward <= back;
        int steps = goForward ? forward : back;

        ShipBuildModeManager.Instance.CancelBuildMode(true);
        player.playerBodyAnimator.SetBool("GrabValidated", false);
        SwitchToItemSlot.Invoke(player, new object[] { target, null });
        for (int i = 0; i < steps; i++)
            SwitchItemSlotsServerRpc.Invoke(player, new object[] { goForward });
        if (player.currentlyHeldObjectServer != null)
            player.currentlyHeldObjectServer.gameObject.GetComponent<AudioSource>()
                .PlayOneShot(player.currentlyHeldObjectServer.itemProperties.grabSFX, 0.6f);
        // Resetting the timer makes the 0.3 s check above block another switch right away.
        TimeSinceSwitchingSlots.SetValue(player, 0f);
    }
}

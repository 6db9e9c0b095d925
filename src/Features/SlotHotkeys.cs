using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace LethalValrorenQOL.Features;

/// <summary>
/// Number keys jump straight to a slot. The server learns of the switch through repeated one-slot
/// RPCs.
/// </summary>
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
        var instance = GameNetworkManager.Instance?.localPlayerController;
        if (instance == null || target < 0 || target >= instance.ItemSlots.Length)
            return;
        // Only the owning, player-controlled local object may switch, and on the server only the
        // host's own player. Test players skip this check.
        if ((!instance.IsOwner || !instance.isPlayerControlled || (instance.IsServer && !instance.isHostPlayerObject)) && !instance.isTestingPlayer)
            return;
        // Enforces a 0.3 s cooldown between switches.
        if ((float)TimeSinceSwitchingSlots.GetValue(instance) < 0.3f)
            return;
        if (instance.isGrabbingObjectAnimation || instance.quickMenuManager.isMenuOpen || instance.inSpecialInteractAnimation
            || (bool)ThrowingObject.GetValue(instance) || instance.isTypingChat || instance.twoHanded || instance.activatingItem || instance.inTerminalMenu)
            return;
        if (instance.jetpackControls || instance.disablingJetpackControls)
            if (instance.currentlyHeldObjectServer != null && instance.currentlyHeldObjectServer.itemProperties.itemId == 13)
                return;

        int cur = instance.currentItemSlot;
        int num = instance.ItemSlots.Length;
        if (cur == target)
            return;
        // C# % keeps the sign, so num is added back before the second %. With 4 slots, going from
        // 3 to 0 gives forward 1 and back 3, so one step forward. Ties go forward.
        int forward = ((target - cur) % num + num) % num;
        int back = num - forward;
        bool goForward = forward <= back;
        int steps = goForward ? forward : back;

        ShipBuildModeManager.Instance.CancelBuildMode(true);
        instance.playerBodyAnimator.SetBool("GrabValidated", false);
        // The local switch is applied directly. Each RPC moves the server one slot, so steps calls
        // reach the same target.
        SwitchToItemSlot.Invoke(instance, new object[] { target, null });
        for (int i = 0; i < steps; i++)
            SwitchItemSlotsServerRpc.Invoke(instance, new object[] { goForward });
        if (instance.currentlyHeldObjectServer != null)
            instance.currentlyHeldObjectServer.gameObject.GetComponent<AudioSource>()
                .PlayOneShot(instance.currentlyHeldObjectServer.itemProperties.grabSFX, 0.6f);
        // Restarts the cooldown checked above.
        TimeSinceSwitchingSlots.SetValue(instance, 0f);
    }
}

// Stands in for the game's player controller: the fields the plugin reads and writes, and plain
// bodies that do what the game does in the methods it patches or calls.
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff;

public class PlayerControllerB : NetworkBehaviour
{
    public GrabbableObject[] ItemSlots = new GrabbableObject[4];
    public int currentItemSlot;
    // The slot that the server holds for this player; each switch RPC moves it one step.
    public int serverItemSlot;
    public GrabbableObject currentlyHeldObjectServer, pocketedFlashlight;
    public bool isPlayerControlled = true, isHostPlayerObject, isTestingPlayer, isPlayerDead, isInsideFactory;
    public bool isGrabbingObjectAnimation, inSpecialInteractAnimation, isTypingChat, twoHanded, activatingItem;
    public bool inTerminalMenu, jetpackControls, disablingJetpackControls, disableLookInput;
    public QuickMenuManager quickMenuManager;
    public Animator playerBodyAnimator;
    public Light helmetLight, nightVision;
    public TextMeshProUGUI cursorTip;
    public Camera gameplayCamera;
    public float targetFOV = 66f;
    public PlayerControllerB spectatedPlayerScript;
    // What the crosshair rests on; the game finds it by a raycast.
    public GrabbableObject hoveringOver;
    private float timeSinceSwitchingSlots = 1f;
    private bool throwingObject;

    private bool IsLocal => this == GameNetworkManager.Instance.localPlayerController;

    public void Update()
    {
        timeSinceSwitchingSlots += Time.deltaTime;
        if (IsLocal) SetHoverTipAndCurrentInteractTrigger();
        SetNightVisionEnabled(!IsLocal);
    }

    private void LateUpdate() { }

    public void SetHoverTipAndCurrentInteractTrigger() =>
        cursorTip.text = hoveringOver != null && !isPlayerDead ? "Grab : [E]" : "";

    // The game lights the local player's way inside the facility only.
    public void SetNightVisionEnabled(bool isNotLocalClient) => nightVision.enabled = !isNotLocalClient && isInsideFactory;

    private void SwitchToItemSlot(int slot, GrabbableObject fillSlotWithItem = null)
    {
        currentItemSlot = slot;
        currentlyHeldObjectServer = ItemSlots[slot];
        if (currentlyHeldObjectServer != null) currentlyHeldObjectServer.SetControlTipsForItem();
        else HUDManager.Instance.ChangeControlTipMultiple(new string[0]);
    }

    private void SwitchItemSlotsServerRpc(bool forwardDirection) =>
        serverItemSlot = (serverItemSlot + (forwardDirection ? 1 : ItemSlots.Length - 1)) % ItemSlots.Length;

    // The player dies and spectates the first living player.
    public void KillPlayer(Vector3 bodyVelocity)
    {
        isPlayerDead = true;
        isPlayerControlled = false;
        helmetLight.enabled = false;
        spectatedPlayerScript = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(p => !p.isPlayerDead);
        StartOfRound.Instance.activeCamera = StartOfRound.Instance.spectateCamera;
        HUDManager.Instance.DisplaySpectatorVoteTip();
    }
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}

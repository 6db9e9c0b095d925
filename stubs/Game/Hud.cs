// Stands in for the game's HUD, ship build mode and settings: the text they put on screen, which
// the plugin rewrites.
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public TextMeshProUGUI[] controlTipLines;
    public TextMeshProUGUI holdButtonToEndGameEarlyText, spectatorTipText, buildModeControlTip;
    public RawImage playerScreenTexture;

    private void Awake() => Instance = this;
    private void Start() { }

    public void Update()
    {
        var p = GameNetworkManager.Instance.localPlayerController;
        holdButtonToEndGameEarlyText.text = p != null && p.isPlayerDead ? "Hold [RMB] to vote for the ship to leave early" : "";
    }

    public void DisplaySpectatorVoteTip() => spectatorTipText.text = "Tell autopilot ship to leave early : [RMB] (Hold)";

    // With an item in hand the first line is its drop tip, and the item's own tips follow.
    public void ChangeControlTipMultiple(string[] allLines, bool holdingItem = false, Item itemProperties = null)
    {
        foreach (var line in controlTipLines) line.text = "";
        int i = 0;
        if (holdingItem) controlTipLines[i++].text = $"Drop {itemProperties.itemName} : [G]";
        foreach (var s in allLines)
            if (i < controlTipLines.Length) controlTipLines[i++].text = s;
    }

    public void ChangeControlTip(int toolTipNumber, string changeTo, bool clearAllOther = false)
    {
        if (clearAllOther)
            foreach (var line in controlTipLines) line.text = "";
        controlTipLines[toolTipNumber].text = changeTo;
    }
}

public class ShipBuildModeManager : MonoBehaviour
{
    public static ShipBuildModeManager Instance;
    private void Awake() => Instance = this;

    public void CreateGhostObjectAndHighlight() =>
        HUDManager.Instance.buildModeControlTip.text = "Confirm: [V] | Rotate: [R] | Store: [X]";

    public void CancelBuildMode(bool cancelBeforePlacement = true) => HUDManager.Instance.buildModeControlTip.text = "";
}

public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance;
    private void Awake() => Instance = this;

    // A rebind in the game's settings overrides the action's first binding that is not a
    // composite's header, then applies the settings.
    public void RebindKey(string action, string path)
    {
        var act = InputSystem.actions.FindAction(action);
        int i = 0;
        while (act.bindings[i].isComposite) i++;
        act.ApplyBindingOverride(i, path);
        UpdateGameToMatchSettings();
    }

    // The game pushes its settings to the running game here; the binds are read where used.
    public void UpdateGameToMatchSettings() { }
}

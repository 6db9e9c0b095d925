// Stands in for the ship's terminal and the Company's deposit desk.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
    public int maxCharactersToType;
}

public class Terminal : MonoBehaviour
{
    public TextMeshProUGUI screenText;
    public int textAdded, groupCredits;

    // The player types a line and presses Enter. The first line takes the player into the
    // terminal.
    public void Submit(string line)
    {
        var p = GameNetworkManager.Instance.localPlayerController;
        if (!p.inTerminalMenu)
        {
            p.inTerminalMenu = true;
            HUDManager.Instance.ChangeControlTip(0, "Quit terminal : [TAB]", true);
        }
        screenText.text += line;
        textAdded = line.Length;
        var node = ParsePlayerSentence();
        screenText.text = node.clearPreviousText ? node.displayText : screenText.text + node.displayText;
    }

    // The game's own parser; the stand-in knows no command of the game's.
    private TerminalNode ParsePlayerSentence()
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        var word = screenText.text.Substring(screenText.text.Length - textAdded).Trim().Split(' ')[0];
        node.displayText = $"The terminal does not know the word \"{word}\".\n\n";
        node.clearPreviousText = true;
        return node;
    }

    public void QuitTerminal()
    {
        var p = GameNetworkManager.Instance.localPlayerController;
        p.inTerminalMenu = false;
        screenText.text = "";
        if (p.currentlyHeldObjectServer != null) p.currentlyHeldObjectServer.SetControlTipsForItem();
        else HUDManager.Instance.ChangeControlTip(0, "", true);
    }
}

public class DepositItemsDesk : NetworkBehaviour
{
    public GameObject deskObjectsContainer;
    public List<GrabbableObject> itemsOnCounter = new();

    public void AddObjectToDeskServerRpc(NetworkObject grabbableObjectNetObject) =>
        itemsOnCounter.Add(grabbableObjectNetObject.GetComponent<GrabbableObject>());

    // The Company pays for the desk's items at the day's rate, into the credits and the quota.
    public void SellItemsOnServer()
    {
        int pay = (int)(itemsOnCounter.Sum(g => g.scrapValue) * StartOfRound.Instance.companyBuyingRate);
        FindObjectOfType<Terminal>().groupCredits += pay;
        TimeOfDay.Instance.quotaFulfilled += pay;
        foreach (var g in itemsOnCounter) Destroy(g.gameObject);
        itemsOnCounter.Clear();
    }
}

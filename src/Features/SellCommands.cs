/*
 * Adds a SELL terminal command with a confirm step. A first-priority Harmony prefix on
 * Terminal.ParsePlayerSentence reads the typed words and passes SELL to Run. Run gathers sellable
 * ship scrap, picks items for the request, stores them in the shared pending list and asks for
 * CONFIRM or DENY. Confirm re-checks the items and sells them through LobbyBridge or, on the host,
 * a coroutine at the deposit desk. Deny, any other command and quitting the terminal clear
 * pending. Money figures are scrap value times the company buying rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace LethalValrorenQOL.Features;

[HarmonyPatch]
public static class SellCommands
{
    /// <summary>
    /// Items awaiting CONFIRM; null means no sale is pending. Only Run sets it.
    /// </summary>
    private static List<GrabbableObject> pending;

    private static TerminalNode Node(string msg)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = msg;
        node.clearPreviousText = true;
        node.maxCharactersToType = 50;
        return node;
    }

    private static float Rate => StartOfRound.Instance.companyBuyingRate;
    /// <summary>
    /// Truncates toward zero: a value of 55 at a 0.8 rate gives 44.
    /// </summary>
    private static int Real(int v) => (int)(v * Rate);

    [HarmonyPatch(typeof(Terminal), nameof(Terminal.QuitTerminal)), HarmonyPostfix]
    private static void OnQuit()
    {
        pending = null;
    }

    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence"), HarmonyPrefix, HarmonyPriority(Priority.First)]
    private static bool Parse(Terminal __instance, ref TerminalNode __result)
    {
        if (!Cfg.SellCommands.Value)
            return true;
        var input = __instance.screenText.text;
        // The last textAdded characters of the screen text are what the player typed; Max guards
        // against a count longer than the text.
        string[] words = input.Substring(Mathf.Max(0, input.Length - __instance.textAdded))
            .Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;

        if (pending != null)
        {
            string w = words[0].ToLowerInvariant();
            // Prefix match, so "c", "con" or "confirm" confirm, and "d" or "deny" deny.
            if ("confirm".StartsWith(w))
            {
                __result = Confirm();
                // Returning false skips the game's parser, and __result becomes the node that is
                // shown.
                return false;
            }
            if ("deny".StartsWith(w))
            {
                pending = null;
                __result = Node("Sell request cancelled.\n\n");
                return false;
            }
            // The command then runs: a sell command below, anything else in the game's parser.
            pending = null; // any other command cancels the pending sale
        }

        if (!words[0].Equals("sell", StringComparison.OrdinalIgnoreCase))
            return true;

        try
        {
            __result = Run(words.Skip(1).ToArray());
        }
        catch (Exception e)
        {
            Plugin.Log.LogError(e);
            __result = Node("Sell command failed: " + e.Message + "\n\n");
        }
        // Errors still return a node, so the game's parser never handles a SELL command.
        return false;
    }

    private static TerminalNode Run(string[] a)
    {
        if (a.Length == 0 || a[0].Equals("help", StringComparison.OrdinalIgnoreCase))
            return Node(
                "LethalValrorenClient selling\n\n" +
                ">SELL <amount>\nSell scrap worth at least <amount>.\n\n" +
                ">SELL QUOTA\nSell just enough to meet the quota.\n\n" +
                ">SELL ALL\nSell every scrap item on the ship.\n\n" +
                ">SELL LIST\nShow sellable scrap on the ship.\n\n");

        var round = StartOfRound.Instance;
        if (round == null || round.inShipPhase)
            return Node("You must be landed at The Company to sell.\n\n");
        if (UnityEngine.Object.FindObjectOfType<DepositItemsDesk>() == null)
            return Node("You cannot sell on this moon.\n\n");

        var scrap = ShipScrap();
        // LIST works for every player, because the host and lobby checks come after it.
        if (a[0].Equals("list", StringComparison.OrdinalIgnoreCase))
            return Node($"Sellable scrap on ship: {scrap.Count} items, ${Real(scrap.Sum(g => g.scrapValue))} at {(int)(Rate * 100)}%\n\n{ItemList(scrap)}\n\n");

        // A non-host can sell only through the lobby mod, and only if its host allows client
        // selling.
        bool remote = !NetworkManager.Singleton.IsHost;
        if (remote && !LobbyBridge.Ready)
            return Node(LobbyBridge.Installed
                ? "Lobby sync is not active (the host needs LethalValrorenServer too). Only the host can sell right now.\n\n"
                : "Only the host can sell. For everyone to sell, host and clients install LethalValrorenServer.\n\n");
        if (remote && !LobbyBridge.ClientSellAllowed)
            return Node("The host has disabled client selling (Lobby panel, F9).\n\n");
        if (scrap.Count == 0)
            return Node("No sellable scrap found on the ship.\n\n");

        int target;
        // SELL ALL uses int.MaxValue as a marker: it skips PickByValue and the "Requested" line,
        // and the total is always shown green.
        if (a[0].Equals("all", StringComparison.OrdinalIgnoreCase))
            target = int.MaxValue;
        else if (a[0].Equals("quota", StringComparison.OrdinalIgnoreCase))
        {
            // Example: a quota of 300 with 180 already fulfilled asks for 120.
            target = TimeOfDay.Instance.profitQuota - TimeOfDay.Instance.quotaFulfilled;
            if (target <= 0)
                return Node("Quota already fulfilled.\n\n");
        }
        else if (!int.TryParse(a[0], out target) || target <= 0)
            return Node("Usage: sell <amount> | sell quota | sell all | sell list\n\n");

        var items = target == int.MaxValue ? scrap : PickByValue(scrap, target);
        int total = Real(items.Sum(g => g.scrapValue));
        pending = items;
        var sb = new StringBuilder();
        string col = target == int.MaxValue || total >= target ? "green" : "red";
        sb.AppendLine($"Found {items.Count} items worth <color={col}>${total}</color>");
        if (target != int.MaxValue)
            sb.AppendLine($"Requested: ${target}");
        sb.AppendLine($"The Company is buying at {(int)(Rate * 100)}%\n");
        if (Cfg.SellShowItems.Value)
            sb.AppendLine(ItemList(items) + "\n");
        sb.AppendLine("Please CONFIRM or DENY.\n\n");
        return Node(sb.ToString());
    }

    private static TerminalNode Confirm()
    {
        var items = pending;
        pending = null;
        var desk = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
        if (desk == null || items == null)
            return Node("Nothing to sell.\n\n");
        // Drops items that were destroyed or picked up after the prompt was built.
        items = items.Where(g => g != null && !g.isHeld).ToList();
        if (items.Count == 0)
            return Node("Items are gone.\n\n");

        // The lobby route comes first; without it the host sells locally and other clients are
        // refused.
        if (LobbyBridge.Ready)
            LobbyBridge.RequestSell(items);
        else if (NetworkManager.Singleton.IsHost)
            StartOfRound.Instance.StartCoroutine(SellRoutine(desk, items));
        else
            return Node("Only the host can sell without LethalValrorenServer.\n\n");

        return Node($"Selling {items.Count} items for ${Real(items.Sum(g => g.scrapValue))}...\n\n");
    }

    private static IEnumerator SellRoutine(DepositItemsDesk desk, List<GrabbableObject> items)
    {
        foreach (var g in items)
        {
            var net = g.GetComponent<NetworkObject>();
            if (net == null)
                continue;
            // Each item is hidden, placed on the desk container and registered through the desk's
            // server RPC before the sale runs.
            g.EnablePhysics(false);
            g.EnableItemMeshes(false);
            g.transform.SetParent(desk.deskObjectsContainer.transform);
            g.transform.localPosition = Vector3.zero;
            desk.AddObjectToDeskServerRpc(net);
        }
        // The sale runs half a second after the desk adds.
        yield return new WaitForSeconds(0.5f);
        desk.SellItemsOnServer();
    }

    /// <summary>
    /// Rebuilt on every access from the comma-separated config, with entries trimmed and blanks
    /// dropped; names are matched to itemName case-insensitively.
    /// </summary>
    private static string[] DontSell => Cfg.DontSellList.Value.Split(',')
        .Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

    private static List<GrabbableObject> ShipScrap()
    {
        // loose ship items + items under unparented AutoParentToShip objects
        var all = new List<GrabbableObject>(StartOfRound.Instance.elevatorTransform.GetComponentsInChildren<GrabbableObject>());
        foreach (var parent in UnityEngine.Object.FindObjectsByType<AutoParentToShip>(FindObjectsSortMode.None))
            if (parent.transform.parent == null)
                all.AddRange(parent.GetComponentsInChildren<GrabbableObject>());
        var ban = DontSell;
        // Distinct removes items found both under the elevator and under an AutoParentToShip
        // object.
        return all.Distinct()
            .Where(g => g != null
                && g.itemProperties != null
                && g.itemProperties.isScrap
                && !g.isHeld
                && g.grabbable
                && g.scrapValue > 0
                && !ban.Any(b => b.Equals(g.itemProperties.itemName, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }

    // items with the smallest scrap-value sum reaching target money; if even everything misses, sell everything
    private static List<GrabbableObject> PickByValue(List<GrabbableObject> scrap, int target)
    {
        int total = scrap.Sum(g => g.scrapValue);
        // If even all the scrap falls short of the target, everything is sold.
        if (Real(total) < target)
            return scrap;
        // subset-sum DP: dp[s] = index+1 of the item that first made scrap-value sum s reachable
        var dp = new int[total + 1];
        // -1 marks sum 0 as reachable without naming an item; 0 anywhere else means unreachable.
        dp[0] = -1;
        for (int i = 0; i < scrap.Count; i++)
        {
            int v = scrap[i].scrapValue;
            // Scanning sums downward lets each item count at most once.
            for (int s = total; s >= v; s--)
                if (dp[s] == 0 && dp[s - v] != 0)
                    dp[s] = i + 1;
        }
        // smallest reachable scrap-value sum S with Real(S) >= target
        int best = total;
        // Example at rate 1 with values 30, 50, 80 and target 70: the reachable sums are 30, 50,
        // 80, 110, 130 and 160, so best is 80; dp[80]=2 recovers the 50 item, then dp[30]=1 the 30
        // item.
        for (int s = 0; s <= total; s++)
            if (dp[s] != 0 && Real(s) >= target)
            {
                best = s;
                break;
            }
        var result = new List<GrabbableObject>();
        int cur = best;
        // Walks back from best, subtracting each recorded item's value until the sum reaches 0.
        while (cur > 0)
        {
            int idx = dp[cur] - 1;
            result.Add(scrap[idx]);
            cur -= scrap[idx].scrapValue;
        }
        return result;
    }

    /// <summary>
    /// Produces lines such as "Name x3: $120", grouped by item name with the highest total first;
    /// single items have no count.
    /// </summary>
    private static string ItemList(List<GrabbableObject> items) =>
        string.Join("\n", items.GroupBy(g => g.itemProperties.itemName)
            .OrderByDescending(gr => gr.Sum(x => x.scrapValue))
            .Select(gr => $"{gr.Key}{(gr.Count() > 1 ? $" x{gr.Count()}" : "")}: ${Real(gr.Sum(x => x.scrapValue))}"));
}

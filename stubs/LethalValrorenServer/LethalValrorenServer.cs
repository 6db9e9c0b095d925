// Stands in for the LethalValrorenServer plugin, outside code that cannot be had here: a small
// working replacement with what LethalValrorenClient reaches. Its network object comes up with
// each session, and the host sells what a player asks it to sell.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Unity.Netcode;
using UnityEngine;

namespace LethalValrorenQOL.Lobby;

[BepInPlugin("valvoto.LethalValrorenServer", "LethalValrorenServer", "1.0.0")]
public class ServerPlugin : BaseUnityPlugin
{
    internal static ManualLogSource Log;
    private ConfigEntry<bool> allowClientSell;

    private void Awake()
    {
        Log = Logger;
        allowClientSell = Config.Bind("Lobby", "AllowClientSell", true, "Clients may sell through the host.");
    }

    private void Update()
    {
        if (ValrorenNet.Instance == null && NetworkManager.Singleton != null)
            new GameObject("ValrorenNet").AddComponent<ValrorenNet>().AllowClientSell.Value = allowClientSell.Value;
    }
}

public class ValrorenNet : NetworkBehaviour
{
    public static ValrorenNet Instance { get; private set; }
    public NetworkVariable<bool> AllowClientSell = new(true);

    private void Awake() => Instance = this;

    // The request reaches the host, which puts the items on the desk and sells them.
    public void RequestSell(List<GrabbableObject> items)
    {
        var desk = FindObjectOfType<DepositItemsDesk>();
        ServerPlugin.Log.LogInfo($"Host sells {items.Count} items worth ${items.Sum(g => g.scrapValue)} for the lobby.");
        foreach (var g in items)
        {
            g.transform.SetParent(desk.deskObjectsContainer.transform);
            desk.AddObjectToDeskServerRpc(g.GetComponent<NetworkObject>());
        }
        desk.SellItemsOnServer();
    }
}

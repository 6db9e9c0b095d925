using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using LethalValrorenQOL.Lobby;

namespace LethalValrorenQOL.Features;

// Soft dependency on LethalValrorenServer: if present, sells are routed through the lobby.
// Network types are only touched inside [MethodImpl(NoInlining)] bodies,
// so a missing lobby mod does not break the callers with a TypeLoadException.
public static class LobbyBridge
{
    public const string LobbyGuid = "valvoto.LethalValrorenServer";

    /// <summary>
    /// This checks only that the plugin is loaded. Its network object may still not exist, which
    /// Ready covers.
    /// </summary>
    public static bool Installed => Chainloader.PluginInfos.ContainsKey(LobbyGuid);

    private static bool broken;

    public static bool Ready
    {
        get
        {
            if (!Installed || broken)
                return false;
            try
            {
                return ReadyImpl();
            }
            catch (Exception e)
            {
                // Any exception from the lobby types keeps Ready false for the rest of the
                // session, so calls do not fail repeatedly.
                broken = true; // disable for this session only
                Plugin.Log.LogWarning("LethalValrorenServer link failed, falling back to host-only selling: " + e.Message);
                return false;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool ReadyImpl()
    {
        return ValrorenNet.Instance != null;
    }

    // whether remote clients may sell; always true when no lobby mod/not started
    public static bool ClientSellAllowed
    {
        get
        {
            if (!Ready)
                return true;
            try
            {
                return ClientSellAllowedImpl();
            }
            catch
            {
                // If the setting can't be read, clients are allowed, which matches behaviour
                // without the lobby mod.
                return true;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool ClientSellAllowedImpl()
    {
        return ValrorenNet.Instance.AllowClientSell.Value;
    }

    /// <summary>
    /// Not guarded itself. Callers must check Ready first.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RequestSell(List<GrabbableObject> items)
    {
        ValrorenNet.Instance.RequestSell(items);
    }
}

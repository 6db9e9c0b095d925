using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalValrorenQOL.Features;

// Re-applies the Visuals tab's switches once per second, like FogControl. Each switch keeps what
// it hid, so turning it off brings back exactly that.
public class Visuals : MonoBehaviour
{
    private static readonly string[] HudParts = { "Inventory", "SprintMeter", "BatteryMeter", "WeightCounter", "ProfitQuota" };
    private readonly List<CustomPass> outlines = new();
    private readonly List<GameObject> mainVolume = new(), helmet = new(), hud = new();
    private float t;

    private void Update()
    {
        t += Time.unscaledDeltaTime;
        if (t < 1f) return;
        t = 0f;
        try
        {
            Outline();
            Hide(Cfg.DisableFog.Value, mainVolume, "VolumeMain");
            Hide(Cfg.DisableHelmet.Value, helmet, "PlayerHUDHelmetModel");
            Hide(Cfg.DisableHud.Value, hud, HudParts);
        }
        catch (Exception e) { Plugin.Log.LogWarning("Visuals apply: " + e.Message); }
    }

    private void Outline()
    {
        if (!Cfg.DisableOutline.Value)
        {
            foreach (var p in outlines) p.enabled = true;
            outlines.Clear();
            return;
        }
        foreach (var vol in FindObjectsOfType<CustomPassVolume>())
            foreach (var p in vol.customPasses)
                if (p.enabled && p.name.IndexOf("Outline", StringComparison.OrdinalIgnoreCase) >= 0) { p.enabled = false; outlines.Add(p); }
    }

    /// <summary>
    /// GameObject.Find sees active objects only, so the hidden ones are kept here to bring back.
    /// </summary>
    private static void Hide(bool off, List<GameObject> hidden, params string[] names)
    {
        if (!off)
        {
            foreach (var g in hidden) if (g != null) g.SetActive(true);
            hidden.Clear();
            return;
        }
        foreach (var n in names)
        {
            var g = GameObject.Find(n);
            if (g != null) { g.SetActive(false); hidden.Add(g); }
        }
    }
}

/*
 * Keeps ambient, interior and weather fog matched to the config, re-applied once a second from
 * Update. Ambient Fog components in global volumes are switched off, scaled or restored from
 * values recorded the first time each is seen, and status-effect profiles are skipped. Interior
 * and weather fog objects are hidden in mode 1, otherwise given custom or recorded density and
 * colour. Clear view forces mode 1 and also disables weather particle renderers and volumetric
 * fogs, later re-enabling exactly those. Static hidden flags are shared with the patches, which
 * apply settings right after level and weather setup.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalValrorenQOL.Features;

// Re-applies the ambient, interior and weather fog settings once per second.
public class FogControl : MonoBehaviour
{
    /// <summary>
    /// State of one Fog component before it was first changed.
    /// </summary>
    private class FogOrig { public bool active, enabled, overrideState; public float meanFreePath; }
    private readonly Dictionary<Fog, FogOrig> ambientOrig = new();
    /// <summary>
    /// A negative value means not captured; Weather captures again while it is negative.
    /// </summary>
    private float indoorOrigPath = -1f;
    private float weatherOrigPath = -1f;
    private Color indoorOrigAlbedo, weatherOrigAlbedo;
    private LocalVolumetricFog indoorRef, weatherRef;
    /// <summary>
    /// Set when mode 1 hid the object, so that leaving it brings the object back.
    /// </summary>
    private static bool indoorHidden, weatherHidden;
    private bool weatherCustom;
    private float t;
    private readonly List<Behaviour> hiddenFog = new();
    private readonly List<Renderer> hiddenParticles = new();

    private static readonly string[] StatusProfiles =
    {
        "PoisonFilter", "DrunkFilter", "UnderwaterFilter", "FlashbangedFilter",
        "InsideFactorySkyVolume", "SeeingRedFilter", "InsanityVolume",
    };

    private void Update()
    {
        // Unscaled time keeps the one-second tick running when time scale is zero.
        t += Time.unscaledDeltaTime;
        if (t < 1f) return;
        t = 0f;
        // An exception skips the remaining steps for that tick; all are retried a second later.
        try { Ambient(); Interior(); Weather(); WeatherVisuals(); }
        catch (Exception e) { Plugin.Log.LogWarning("Fog apply: " + e.Message); }
    }

    private void WeatherVisuals()
    {
        var ts = TimeOfDay.Instance;
        if (!Cfg.ClearView.Value || ts == null || ts.effects == null)
        {
            // Only components this class disabled are turned back on; ones disabled by the game
            // stay off.
            foreach (var f in hiddenFog) if (f != null) f.enabled = true;
            foreach (var r in hiddenParticles) if (r != null) r.enabled = true;
            hiddenFog.Clear(); hiddenParticles.Clear();
            return;
        }
        foreach (var eff in ts.effects)
        {
            if (eff?.effectObject == null) continue;
            foreach (var r in eff.effectObject.GetComponentsInChildren<ParticleSystemRenderer>(true))
                if (r.enabled) { r.enabled = false; hiddenParticles.Add(r); }
            foreach (var f in eff.effectObject.GetComponentsInChildren<LocalVolumetricFog>(true))
                if (f.enabled) { f.enabled = false; hiddenFog.Add(f); }
        }
    }

    private void Ambient()
    {
        // Mode 1 turns fog off, mode 2 scales its distance, and any other value restores it; with
        // a recorded path of 50 and distance 2, mode 2 sets 100, always computed from the record
        // so it never compounds.
        int mode = Cfg.ClearView.Value ? 1 : Cfg.AmbientFogMode.Value;
        foreach (var vol in GameObject.FindObjectsOfType<Volume>())
        {
            if (!vol.isGlobal || vol.sharedProfile == null) continue;
            string name = vol.sharedProfile.name ?? "";
            bool status = false;
            foreach (var s in StatusProfiles)
                if (name.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0) { status = true; break; }
            // Profiles whose name contains a status name keep their fog untouched.
            if (status) continue;
            if (!vol.sharedProfile.TryGet<Fog>(out var fog)) continue;

            // The first sight records the state; later ticks reuse the record, so the values
            // written here never replace the recorded originals.
            if (!ambientOrig.TryGetValue(fog, out var o))
                ambientOrig[fog] = o = new FogOrig { active = fog.active, enabled = fog.enabled.value, overrideState = fog.enabled.overrideState, meanFreePath = fog.meanFreePath.value };

            if (mode == 1)
            {
                fog.active = false;
                fog.enabled.value = false;
                fog.enabled.overrideState = false;
            }
            else
            {
                fog.active = o.active;
                fog.enabled.value = o.enabled;
                fog.enabled.overrideState = o.overrideState;
                fog.meanFreePath.value = mode == 2 ? o.meanFreePath * Cfg.AmbientFogDistance.Value : o.meanFreePath;
            }
        }
    }

    private void Interior()
    {
        var rm = RoundManager.Instance;
        if (rm == null || rm.indoorFog == null) return;
        var f = rm.indoorFog;
        // A different fog object gets its own path and colour recorded before any change.
        if (indoorRef != f) { indoorRef = f; indoorOrigPath = f.parameters.meanFreePath; indoorOrigAlbedo = f.parameters.albedo; }

        int mode = Cfg.ClearView.Value ? 1 : Cfg.InteriorFogMode.Value;
        // Mode 2 forces the object on, and leaving mode 1 brings back what it hid. Otherwise its
        // active state is left as it was.
        if (mode == 1) { if (f.gameObject.activeSelf) { f.gameObject.SetActive(false); indoorHidden = true; } }
        else if (mode == 2 || indoorHidden) { if (!f.gameObject.activeSelf) f.gameObject.SetActive(true); indoorHidden = false; }
        if (mode == 1) return;

        var p = f.parameters;
        // Without custom density the recorded path is written back, undoing an earlier custom
        // value.
        p.meanFreePath = Cfg.InteriorFogCustomDensity.Value ? Cfg.InteriorFogThinness.Value : indoorOrigPath;
        // An unparsable colour string falls back to the recorded colour; a parsed one takes the
        // configured alpha.
        if (Cfg.InteriorFogCustomColor.Value && ColorUtility.TryParseHtmlString(Cfg.InteriorFogColor.Value, out var c))
        { c.a = Cfg.InteriorFogAlpha.Value; p.albedo = c; }
        else p.albedo = indoorOrigAlbedo;
        f.parameters = p;
    }

    private void Weather()
    {
        var ts = TimeOfDay.Instance;
        if (ts == null || ts.foggyWeather == null) return;
        var f = ts.foggyWeather;
        var p = f.parameters;
        // Captures on a new object or while the path is still unset.
        if (weatherRef != f || weatherOrigPath < 0f) { weatherRef = f; weatherOrigPath = p.meanFreePath; weatherOrigAlbedo = p.albedo; }

        int mode = Cfg.ClearView.Value ? 1 : Cfg.WeatherFogMode.Value;
        // Without custom density the game's current value is captured. Right after custom density
        // is left, the captured value is put back first.
        if (!Cfg.WeatherFogCustomDensity.Value)
        {
            // weatherCustom means the previous tick wrote a custom path, so the recorded game
            // value is put back before recapturing.
            if (weatherCustom) p.meanFreePath = weatherOrigPath;
            weatherOrigPath = p.meanFreePath;
        }
        // Mode 1 returns before parameters are written, so the density is left as is while hidden.
        if (mode == 1) { if (f.gameObject.activeSelf) { f.gameObject.SetActive(false); weatherHidden = true; } return; }
        // Unlike interior fog, modes other than 1 only re-show an object this class hid.
        if (weatherHidden) { f.gameObject.SetActive(true); weatherHidden = false; }
        // Remembered so the next tick knows whether to restore the recorded path.
        weatherCustom = Cfg.WeatherFogCustomDensity.Value;
        if (Cfg.WeatherFogCustomDensity.Value) p.meanFreePath = Cfg.WeatherFogThinness.Value;
        f.parameters = p;
    }

    [HarmonyPatch]
    public static class Patches
    {
        // Re-applies the custom weather fog density after the game sets up the weather.
        [HarmonyPatch(typeof(TimeOfDay), nameof(TimeOfDay.SetWeatherBasedOnVariables))]
        [HarmonyPostfix]
        private static void AfterWeather(TimeOfDay __instance)
        {
            if (__instance.foggyWeather == null || !Cfg.WeatherFogCustomDensity.Value) return;
            var p = __instance.foggyWeather.parameters;
            // Written at once so the custom density holds without waiting for the next tick.
            p.meanFreePath = Cfg.WeatherFogThinness.Value;
            __instance.foggyWeather.parameters = p;
        }

        // Applies the interior fog visibility mode once the level's enemy list is refreshed.
        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.RefreshEnemiesList))]
        [HarmonyPostfix]
        private static void AfterLevelLoad(RoundManager __instance)
        {
            if (__instance.indoorFog == null) return;
            if (Cfg.ClearView.Value || Cfg.InteriorFogMode.Value == 1)
            {
                // Records whether the object was visible so leaving mode 1 shows it again; if it
                // was already inactive the flag stays false.
                indoorHidden = __instance.indoorFog.gameObject.activeSelf;
                __instance.indoorFog.gameObject.SetActive(false);
                return;
            }
            // Other modes leave the object as the level set it.
            if (Cfg.InteriorFogMode.Value == 2) __instance.indoorFog.gameObject.SetActive(true);
        }
    }
}

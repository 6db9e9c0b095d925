/*
 * Adjusts the local player's view each frame and re-applies render settings on demand. A Harmony
 * postfix on PlayerControllerB.LateUpdate runs for every player but acts only for the local one.
 * It eases the gameplay camera's field of view toward the game's target plus a configured offset.
 * When the shared dirty flag is set, it calls ApplyNow once, which resizes the screen render
 * texture, retargets the cameras drawing to it, sets anti-aliasing and pushes texture, LOD and
 * anisotropic quality settings. MarkDirty and HUD start set the flag again.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalValrorenQOL.Features;

[HarmonyPatch]
public static class GraphicsTweaks
{
    /// <summary>
    /// Starts true so the first local LateUpdate applies settings; ApplyNow clears it on entry.
    /// </summary>
    private static bool dirty = true;
    /// <summary>
    /// The game's own screen texture, captured once; it sets the base size and is used again when
    /// the scale is 1.
    /// </summary>
    private static RenderTexture original;
    private static RenderTexture scaled;
    private static readonly List<Camera> cameras = new();

    public static void MarkDirty()
    {
        dirty = true;
    }

    [HarmonyPatch(typeof(HUDManager), "Start"), HarmonyPostfix]
    private static void OnHudStart()
    {
        dirty = true;
    }

    [HarmonyPatch(typeof(PlayerControllerB), "LateUpdate"), HarmonyPostfix]
    private static void LateUpdate(PlayerControllerB __instance)
    {
        if (!Cfg.GraphicsEnabled.Value)
            return;
        PlayerControllerB local = GameNetworkManager.Instance?.localPlayerController;
        if (local == null || __instance != local)
            return;

        // FOV offset, smoothed towards the target
        if (Cfg.FovOffset.Value != 0 && !local.inTerminalMenu && local.gameplayCamera != null)
        {
            float target = local.targetFOV + Cfg.FovOffset.Value;
            // Each frame closes a fraction 6 × deltaTime of the remaining gap (about 0.1 at 60
            // fps), so the view eases toward the target instead of snapping.
            local.gameplayCamera.fieldOfView = Mathf.Lerp(local.gameplayCamera.fieldOfView, target, 6f * Time.deltaTime);
        }

        if (dirty)
            ApplyNow(local);
    }

    private static void ApplyNow(PlayerControllerB local)
    {
        // Cleared before the work, so a failing apply is logged once instead of being retried
        // every frame.
        dirty = false;
        try
        {
            var hud = HUDManager.Instance;
            if (hud == null || hud.playerScreenTexture == null || local.gameplayCamera == null)
                return;

            if (original == null)
                original = local.gameplayCamera.targetTexture;
            if (original == null)
                return;

            // swap the target texture on every camera using the original. They are found before
            // the old scaled texture is destroyed below, while they still point at it.
            cameras.Clear();
            // Passing true also finds inactive cameras, so they are retargeted as well.
            foreach (var cam in Object.FindObjectsOfType<Camera>(true))
                if (cam.targetTexture == original || (scaled != null && cam.targetTexture == scaled))
                    cameras.Add(cam);

            float scale = Cfg.ResolutionScale.Value;
            RenderTexture target;
            if (Mathf.Approximately(scale, 1f))
            {
                target = original;
            }
            else
            {
                if (scaled != null)
                {
                    scaled.Release();
                    Object.Destroy(scaled);
                }
                var desc = original.descriptor;
                // Example: a 1000×600 original at scale 0.75 gives 750×450; the rest of the
                // descriptor is copied from the original.
                desc.width = Mathf.RoundToInt(original.width * scale);
                desc.height = Mathf.RoundToInt(original.height * scale);
                scaled = new RenderTexture(desc)
                {
                    name = "ValrorenQOL_Screen",
                    filterMode = FilterMode.Bilinear,
                };
                scaled.Create();
                target = scaled;
            }

            foreach (var cam in cameras)
            {
                cam.targetTexture = target;
                var hd = cam.GetComponent<HDAdditionalCameraData>();
                if (hd != null)
                    hd.antialiasing = (HDAdditionalCameraData.AntialiasingMode)Cfg.AntiAliasing.Value;
            }
            // The HUD image is pointed at the same texture the cameras now render to.
            hud.playerScreenTexture.texture = target;

            // texture quality. mip limit 0 = full, 1 = half
            QualitySettings.globalTextureMipmapLimit = Cfg.TextureQuality.Value;
            QualitySettings.lodBias = Cfg.LodBias.Value;
            // Values other than 1 and 2 leave the anisotropic setting as it is.
            if (Cfg.Anisotropic.Value == 1)
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            else if (Cfg.Anisotropic.Value == 2)
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;

            Plugin.Log.LogInfo($"Graphics applied: {target.width}x{target.height}, AA {Cfg.AntiAliasing.Value}, tex {Cfg.TextureQuality.Value}, lod {Cfg.LodBias.Value}");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Graphics apply failed: " + e);
        }
    }
}

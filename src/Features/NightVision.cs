/*
 * Keeps a hidden directional light aimed along the active camera to brighten the local view while
 * night vision is enabled. LateUpdate creates the light on first need, copies the camera's
 * rotation and updates intensity only when the config changes. It disables the light whenever the
 * setting is off or there is no camera or local player. A Harmony postfix also forces the game's
 * per-player nightVision light on for the local player, or for the player being spectated.
 */
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalValrorenQOL.Features;

public class NightVision : MonoBehaviour
{
    private Light light;
    private HDAdditionalLightData hd;

    private void LateUpdate()
    {
        bool want = Cfg.NightVision.Value && StartOfRound.Instance != null && GameNetworkManager.Instance?.localPlayerController != null;
        // activeCamera is read only when want is true, and want has already checked
        // StartOfRound.Instance.
        var cam = want ? StartOfRound.Instance.activeCamera : null;
        if (!want || cam == null)
        {
            if (light != null && light.enabled)
                light.enabled = false;
            return;
        }

        if (light == null)
            Create();

        light.transform.rotation = cam.transform.rotation;
        float wantedIntensity = Cfg.NightVisionStrength.Value;
        // Compared first so SetIntensity runs only when the configured lux value changes.
        if (!Mathf.Approximately(hd.intensity, wantedIntensity))
            hd.SetIntensity(wantedIntensity, LightUnit.Lux);
        if (!light.enabled)
            light.enabled = true;
    }

    private void Create()
    {
        var go = new GameObject("ValrorenNightVision");
        // DontDestroyOnLoad keeps the light across scene loads, so Create runs once per session
        // unless the object is lost.
        DontDestroyOnLoad(go);
        go.hideFlags = HideFlags.HideAndDontSave;
        light = go.AddComponent<Light>();
        light.type = LightType.Directional;
        light.shadows = LightShadows.None;
        light.color = new Color(0.92f, 0.97f, 0.92f);

        hd = go.GetComponent<HDAdditionalLightData>() ?? go.AddComponent<HDAdditionalLightData>();
        hd.affectsVolumetric = false;
        hd.EnableShadows(false);
        hd.SetIntensity(Cfg.NightVisionStrength.Value, LightUnit.Lux);
        Plugin.Log.LogInfo("Night vision light created.");
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetNightVisionEnabled)), HarmonyPostfix]
    private static void After(PlayerControllerB __instance, bool isNotLocalClient)
    {
        if (!Cfg.NightVision.Value || __instance.nightVision == null)
            return;
        var local = GameNetworkManager.Instance?.localPlayerController;
        // isNotLocalClient picks which check applies: the player being spectated, or the local
        // player itself.
        if (local != null && (isNotLocalClient ? local.spectatedPlayerScript == __instance : __instance == local))
            __instance.nightVision.enabled = true;
    }
}

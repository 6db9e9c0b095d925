// Stands in for the game's landing at the Company: builds what the game has in its scene once the
// ship has landed, with the local player as the host or as a client.
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

public static class Scene
{
    // The screen the cameras render into is one of the game's assets, which outlive a scene.
    private static RenderTexture screen;

    public static void Land(bool host)
    {
        Engine.LoadScene();
        InputSystem.actions = new InputActionAsset(
            new InputAction("Discard", "<Keyboard>/g", "<Gamepad>/buttonEast"),
            new InputAction("QEItemInteract", "1DAxis", "<Keyboard>/q", "<Keyboard>/e", "1DAxis", "<Gamepad>/dpad/down", "<Gamepad>/dpad/up"),
            new InputAction("ActivateItem", "<Mouse>/leftButton", "<Gamepad>/rightTrigger"),
            new InputAction("UseUtilitySlot", "<Keyboard>/tab", "<Gamepad>/leftShoulder"),
            new InputAction("Interact", "<Keyboard>/e", "<Gamepad>/buttonWest"),
            new InputAction("PingScan", "<Mouse>/rightButton", "<Gamepad>/rightShoulder"),
            new InputAction("ConfirmBuildMode", "<Keyboard>/v", "<Gamepad>/buttonSouth"),
            new InputAction("Delete", "<Keyboard>/x", "<Gamepad>/buttonNorth"));

        var sys = Make("Systems");
        sys.AddComponent<NetworkManager>().IsHost = host;
        var round = sys.AddComponent<StartOfRound>();
        var time = sys.AddComponent<TimeOfDay>();
        var rm = sys.AddComponent<RoundManager>();
        sys.AddComponent<ShipBuildModeManager>();
        sys.AddComponent<IngamePlayerSettings>();
        var hud = sys.AddComponent<HUDManager>();
        hud.controlTipLines = new[] { Text(sys), Text(sys), Text(sys), Text(sys) };
        hud.holdButtonToEndGameEarlyText = Text(sys);
        hud.spectatorTipText = Text(sys);
        hud.buildModeControlTip = Text(sys);
        foreach (var part in new[] { "PlayerHUDHelmetModel", "Inventory", "SprintMeter", "BatteryMeter", "WeightCounter", "ProfitQuota" })
            Make(part);
        if (screen == null)
        {
            screen = new RenderTexture(new RenderTextureDescriptor { width = 860, height = 520 });
            screen.Create();
        }
        hud.playerScreenTexture = Make("PlayerScreen").AddComponent<RawImage>();
        hud.playerScreenTexture.texture = screen;

        var ship = Make("HangarShip").transform;
        round.elevatorTransform = ship;
        round.companyBuyingRate = 0.8f;
        round.randomMapSeed = 1234;
        Item<GrabbableObject>("Brass bell", 40, ship);
        Item<GrabbableObject>("Ring", 25, ship);
        Item<GrabbableObject>("Airhorn", 60, ship);
        Item<GrabbableObject>("Brass bell", 33, ship);
        Item<GrabbableObject>("Toy cube", 18, Make("StorageCloset").AddComponent<AutoParentToShip>().transform);
        Make("DepositCounter").AddComponent<DepositItemsDesk>().deskObjectsContainer = Make("DeskObjects");
        var terminal = Make("Terminal").AddComponent<Terminal>();
        terminal.screenText = Text(terminal.gameObject);
        terminal.groupCredits = 60;
        time.profitQuota = 100;

        var local = Player("Player", host, host, true);
        var other = Player("Player (1)", host, !host, false);
        round.allPlayerScripts = new[] { local, other };
        round.localPlayerController = sys.AddComponent<GameNetworkManager>().localPlayerController = local;
        round.activeCamera = local.gameplayCamera = Camera("GameplayCamera", screen, new Quaternion(0f, 0.38f, 0f, 0.92f));
        round.spectateCamera = Camera("SpectateCamera", screen, new Quaternion(0.2f, 0f, 0f, 0.98f));
        var flashlight = Item<FlashlightItem>("Flashlight", 0, local.transform, "Switch light : [RMB]");
        flashlight.flashlightBulb = Light(flashlight.gameObject);
        flashlight.flashlightBulbGlow = Light(flashlight.gameObject);
        local.ItemSlots = new[] { flashlight, Item<GrabbableObject>("Coffee mug", 30, local.transform, "Inspect : [Z]"), null,
            Item<GrabbableObject>("Chattering teeth", 22, local.transform, "Wind up : [Q]") };
        foreach (var item in local.ItemSlots.Where(i => i != null)) item.isHeld = true;
        local.currentlyHeldObjectServer = flashlight;
        local.hoveringOver = ship.GetComponentsInChildren<GrabbableObject>()[0];

        foreach (var (name, path) in new[] { ("VolumeMain", 400f), ("InsanityVolume", 300f) })
        {
            var v = Make(name).AddComponent<Volume>();
            v.isGlobal = true;
            v.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            v.sharedProfile.name = name;
            var fog = ScriptableObject.CreateInstance<Fog>();
            fog.meanFreePath.value = path;
            v.sharedProfile.components.Add(fog);
        }
        Make("OutlinePass").AddComponent<CustomPassVolume>().customPasses.Add(new CustomPass { name = "Outline" });
        rm.indoorFog = Make("IndoorFog").AddComponent<LocalVolumetricFog>();
        rm.indoorFog.parameters = new LocalVolumetricFogArtistParameters { meanFreePath = 5f, albedo = new Color(0.149f, 0.09f, 0.063f) };
        time.foggyWeather = Make("FoggyWeather").AddComponent<LocalVolumetricFog>();
        time.foggyWeather.parameters = new LocalVolumetricFogArtistParameters { albedo = Color.white };
        time.foggyWeather.gameObject.SetActive(false);
        var effect = Make("FoggyWeatherEffect");
        effect.AddComponent<ParticleSystemRenderer>();
        Make("Mist", effect.transform).AddComponent<LocalVolumetricFog>();
        time.effects = new[] { new WeatherEffect { effectObject = effect } };

        // What the game does as the level finishes loading.
        time.SetWeatherBasedOnVariables();
        rm.RefreshEnemiesList();
        flashlight.SetControlTipsForItem();
    }

    private static GameObject Make(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent);
        return g;
    }

    private static TextMeshProUGUI Text(GameObject g) => g.AddComponent<TextMeshProUGUI>();

    private static Light Light(GameObject g)
    {
        var light = g.AddComponent<Light>();
        light.enabled = false;
        return light;
    }

    private static Camera Camera(string name, RenderTexture screen, Quaternion rotation)
    {
        var g = Make(name);
        g.transform.rotation = rotation;
        g.AddComponent<HDAdditionalCameraData>();
        var cam = g.AddComponent<Camera>();
        cam.targetTexture = screen;
        cam.fieldOfView = 66f;
        return cam;
    }

    private static T Item<T>(string name, int value, Transform parent, params string[] toolTips) where T : GrabbableObject
    {
        var g = Make(name, parent);
        g.AddComponent<NetworkObject>();
        g.AddComponent<AudioSource>();
        var item = g.AddComponent<T>();
        item.itemProperties = ScriptableObject.CreateInstance<Item>();
        item.itemProperties.itemName = name;
        item.itemProperties.isScrap = value > 0;
        item.itemProperties.toolTips = toolTips;
        item.scrapValue = value;
        return item;
    }

    private static PlayerControllerB Player(string name, bool server, bool hostPlayer, bool owner)
    {
        var g = Make(name);
        var p = g.AddComponent<PlayerControllerB>();
        p.IsOwner = owner;
        p.IsServer = server;
        p.isHostPlayerObject = hostPlayer;
        p.quickMenuManager = g.AddComponent<QuickMenuManager>();
        p.playerBodyAnimator = g.AddComponent<Animator>();
        p.helmetLight = Light(g);
        p.nightVision = Light(g);
        p.cursorTip = Text(g);
        return p;
    }
}

// Stands in for the game's round, network and level state: the ship, the players, the quota, the
// weather and the facility fog.
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB localPlayerController;
    public PlayerControllerB[] allPlayerScripts;
    public bool localPlayerUsingController, inShipPhase;
    public float companyBuyingRate = 1f;
    public int randomMapSeed;
    public Transform elevatorTransform;
    public Camera activeCamera, spectateCamera;
    private void Awake() => Instance = this;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    private void Awake() => Instance = this;
}

// Furniture that stays with the ship; what is stored in it counts as aboard.
public class AutoParentToShip : MonoBehaviour { }

public class WeatherEffect
{
    public GameObject effectObject;
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;
    public int profitQuota, quotaFulfilled;
    public WeatherEffect[] effects;
    public LocalVolumetricFog foggyWeather;
    private void Awake() => Instance = this;

    // On a foggy day the game rolls the fog's thickness from the map seed.
    public void SetWeatherBasedOnVariables()
    {
        var p = foggyWeather.parameters;
        p.meanFreePath = new System.Random(StartOfRound.Instance.randomMapSeed).Next(5, 15);
        foggyWeather.parameters = p;
        foggyWeather.gameObject.SetActive(true);
    }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public LocalVolumetricFog indoorFog;
    private void Awake() => Instance = this;

    // The game counts the level's enemies here; the Company has none.
    public void RefreshEnemiesList() { }
}

// Stands in for the game's items: scrap and tools that players carry and the Company buys, and
// the flashlight.
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public int itemId;
    public bool isScrap;
    public AudioClip grabSFX;
    public string[] toolTips = new string[0];
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool isHeld, grabbable = true;
    public int scrapValue;

    // Physics and meshes belong to the engine, which draws nothing here.
    public void EnablePhysics(bool enable) { }
    public void EnableItemMeshes(bool enable) { }

    public void SetControlTipsForItem() => HUDManager.Instance.ChangeControlTipMultiple(itemProperties.toolTips, true, itemProperties);
}

public class FlashlightItem : GrabbableObject
{
    public Light flashlightBulb, flashlightBulbGlow;
    public bool isBeingUsed, usingPlayerHelmetLight;

    public void UseItemOnClient(bool buttonDown = true)
    {
        isBeingUsed = !isBeingUsed;
        flashlightBulb.enabled = flashlightBulbGlow.enabled = isBeingUsed;
    }

    // Tells the other players' games; there are none in this process.
    public void PocketFlashlightServerRpc(bool stillUsingFlashlight = false) { }
}

// Stands in for Unity Netcode for GameObjects: one process plays the session, so the network
// state is only the flags that the scene sets (host or client, owner, server).
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public bool IsHost;
    private void Awake() => Singleton = this;
}

public class NetworkObject : MonoBehaviour { }

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsOwner, IsServer;
}

public class NetworkVariable<T>
{
    public T Value { get; set; }
    public NetworkVariable(T value = default) => Value = value;
}

// Stands in for the Unity engine's object model and player loop: live objects that can be found
// and destroyed, game objects with components and a transform hierarchy, and the frame that the
// host runs (Start, Update, coroutines, LateUpdate, OnGUI).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }
public enum FindObjectsSortMode { None, InstanceID }

public class Object
{
    internal static readonly List<Object> Live = new();
    internal bool destroyed, keep;
    public string name { get; set; }
    public HideFlags hideFlags { get; set; }

    public Object() => Live.Add(this);

    /// <summary>
    /// Destruction happens at once here, components and children included; Unity defers it to the
    /// end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is null || obj.destroyed) return;
        obj.destroyed = true;
        Live.Remove(obj);
        if (obj is Component c)
            c.gameObject.components.Remove(c);
        else if (obj is GameObject g)
        {
            foreach (var t in g.transform.children.ToArray()) Destroy(t.gameObject);
            foreach (var comp in g.components.ToArray()) Destroy(comp);
            g.transform.SetParent(null);
        }
    }

    public static void DontDestroyOnLoad(Object target) => target.keep = true;

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
    /// <summary>
    /// The sort mode is ignored, so results come in creation order; Unity sorts by instance ID when
    /// asked.
    /// </summary>
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);

    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
        Live.OfType<T>().Where(o => includeInactive || o is not Component c || c.gameObject.activeInHierarchy).ToArray();

    // Unity's null check: a destroyed object equals null.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = (Transform)AddComponent(typeof(Transform));
    }

    public static GameObject Find(string name) => Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type);
        c.gameObject = this;
        components.Add(c);
        // Awake runs even when the object is inactive; Unity delays it until the object first
        // becomes active.
        if (c is MonoBehaviour b) Engine.Send(b, "Awake");
        return c;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Only the flag changes; Unity also calls OnEnable or OnDisable on the object's behaviours.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        if (!includeInactive && !activeInHierarchy) return new T[0];
        return components.OfType<T>()
            .Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion rotation { get; set; }

    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
    public void StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public static class Time
{
    public static float time { get; private set; }
    /// <summary>
    /// A fixed 1/60 s per frame; Unity measures the real time between frames.
    /// </summary>
    public static float deltaTime => 1f / 60f;
    public static float unscaledDeltaTime => deltaTime;
    internal static void Tick() => time += deltaTime;
}

// The host's side of the engine: one Frame call per frame, and a scene load that clears the
// previous scene.
public static class Engine
{
    private class Routine { public MonoBehaviour owner; public IEnumerator body; public float until; }
    private static readonly List<Routine> routines = new();
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

    public static void Frame()
    {
        Time.Tick();
        Run("Update");
        foreach (var r in routines.ToArray())
            if (r.owner == null) routines.Remove(r);
            else if (Time.time >= r.until) Step(r);
        Run("LateUpdate");
        GUILayout.BeginFrame();
        Run("OnGUI");
        GUILayout.EndFrame();
        Keyboard.current.EndFrame();
    }

    // Destroys every root object that was not kept with DontDestroyOnLoad.
    public static void LoadScene()
    {
        foreach (var g in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.keep).ToArray())
            Object.Destroy(g);
    }

    internal static void Start(MonoBehaviour owner, IEnumerator body)
    {
        var r = new Routine { owner = owner, body = body };
        routines.Add(r);
        Step(r);
    }

    private static void Step(Routine r)
    {
        if (!r.body.MoveNext()) routines.Remove(r);
        else if (r.body.Current is WaitForSeconds w) r.until = Time.time + w.seconds;
    }

    private static void Run(string message)
    {
        foreach (var b in Object.Live.OfType<MonoBehaviour>().ToArray())
        {
            if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
            if (!b.started)
            {
                b.started = true;
                Send(b, "Start");
            }
            Send(b, message);
        }
    }

    // Calls a message method, private ones and those of base classes included. An exception is
    // logged and the frame goes on, as in Unity.
    internal static void Send(MonoBehaviour b, string message)
    {
        var key = (b.GetType(), message);
        if (!messages.TryGetValue(key, out var m))
        {
            for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[key] = m;
        }
        try { m?.Invoke(b, null); }
        catch (TargetInvocationException e) { Console.WriteLine($"[Error  :Unity] {b.GetType().Name}.{message}: {e.InnerException}"); }
    }
}

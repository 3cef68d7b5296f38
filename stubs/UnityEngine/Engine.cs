// Stand-in for the engine: the scene, its frame loop and messages; a renderer that prints what changes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine {
    internal static List<GameObject> _objects = new List<GameObject>();
    internal static List<GameObject> _destroyed = new List<GameObject>();
    static HashSet<Component> _started = new HashSet<Component>();
    static ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
    static List<Shown> _shown = new List<Shown>();
    static Stopwatch _clock = new Stopwatch();
    static bool _running;

    record Shown(object m_key, object m_first, object m_last, string m_line);

    public static void Load(Action p_build) {
        _running = false;
        _objects.Clear();
        _posted.Clear();
        NetworkView._sceneViews = 0;
        p_build();
        _running = true;
        _clock.Restart();
        // Awake is sent only here and from Instantiate, and only to components on active objects;
        // Unity instead calls it as each component is added to an active object.
        Broadcast("Awake");
    }

    public static void Frame() {
        Time.deltaTime = (float)_clock.Elapsed.TotalSeconds;
        _clock.Restart();
        while (_posted.TryDequeue(out Action action)) {
            Run(action);
        }
        Component[] live = Live();
        foreach (Component component in live.Where(_started.Add)) {
            Send(component, "Start");
        }
        foreach (Component component in live) {
            Send(component, "Update");
        }
        // Destroyed objects leave at the frame's end as in Unity, but their components get no
        // OnDestroy, which Unity sends.
        foreach (GameObject destroyed in _destroyed) {
            destroyed.transform.Attach(null);
            Prefab(destroyed);
            Show(destroyed.name + " removed");
        }
        _destroyed.Clear();
        foreach (Shown shown in _shown.Where(s => !Equals(s.m_first, s.m_last))) {
            Console.WriteLine(shown.m_line);
        }
        _shown.Clear();
    }

    public static GameObject Prefab(GameObject p_root) {
        _objects.Remove(p_root);
        foreach (Transform child in p_root.transform._children) {
            Prefab(child.gameObject);
        }
        return p_root;
    }

    static Component[] Live() => _objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).ToArray();

    public static void Send(Component p_target, string p_message, params object[] p_args) {
        MethodInfo method = p_target.GetType().GetMethod(p_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (method != null) {
            Run(() => method.Invoke(p_target, p_args));
        }
    }

    internal static void Broadcast(string p_message, params object[] p_args) {
        foreach (Component component in Live()) {
            Send(component, p_message, p_args);
        }
    }

    // A script's exception is printed and the game goes on.
    public static void Run(Action p_action) {
        try {
            p_action();
        } catch (Exception e) {
            Console.WriteLine(e is TargetInvocationException ? e.InnerException : e);
        }
    }

    internal static void Post(Action p_action) => _posted.Enqueue(p_action);

    internal static void Show(string p_line) {
        if (_running) {
            Console.WriteLine(p_line);
        }
    }

    // A change is printed at the frame's end, if it still differs.
    internal static T Change<T>(object p_key, T p_old, T p_new, string p_line) {
        int index = _shown.FindIndex(s => s.m_key == p_key);
        if (index >= 0) {
            _shown[index] = _shown[index] with { m_last = p_new, m_line = p_line };
        } else if (_running && !Equals(p_old, p_new)) {
            _shown.Add(new Shown(p_key, p_old, p_new, p_line));
        }
        return p_new;
    }
}

// Stand-in for the engine: objects, components, the transform hierarchy and the assets in Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

public class Object {
    public string name;

    // Clones a prefab's hierarchy; references inside it point at the clone.
    public static Object Instantiate(Object p_original) {
        Dictionary<Object, Object> map = new Dictionary<Object, Object>();
        GameObject clone = Clone((GameObject)p_original, null, map);
        Component[] copies = map.Values.OfType<Component>().ToArray();
        foreach (Component copy in copies) {
            foreach (FieldInfo field in copy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (field.GetValue(copy) is Object value && map.TryGetValue(value, out Object mapped)) {
                    field.SetValue(copy, mapped);
                }
            }
        }
        foreach (Component copy in copies) {
            Engine.Send(copy, "Awake");
        }
        return clone;
    }

    /// <summary>
    /// p_rotation is ignored.
    /// </summary>
    public static Object Instantiate(Object p_original, Vector3 p_position, Quaternion p_rotation) {
        GameObject clone = (GameObject)Instantiate(p_original);
        clone.transform.position = p_position;
        return clone;
    }

    static GameObject Clone(GameObject p_source, Transform p_parent, Dictionary<Object, Object> p_map) {
        GameObject clone = new GameObject(p_source.name) { tag = p_source.tag, _activeSelf = p_source._activeSelf };
        clone.transform.position = p_source.transform.position;
        clone.transform.Attach(p_parent);
        p_map[p_source] = clone;
        p_map[p_source.transform] = clone.transform;
        foreach (Component component in p_source._components.Skip(1)) {
            clone._components.Add((Component)(p_map[component] = (Object)component.MemberwiseClone()));
        }
        foreach (Transform child in p_source.transform._children) {
            Clone(child.gameObject, clone.transform, p_map);
        }
        return clone;
    }

    /// <summary>
    /// Only GameObjects are accepted; Unity can also destroy a component.
    /// </summary>
    public static void Destroy(Object p_object) => Engine._destroyed.Add((GameObject)p_object);

    /// <summary>
    /// Includes components on inactive objects, which Unity leaves out.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => Engine._objects.SelectMany(g => g._components).OfType<T>().ToArray();
}

public class GameObject : Object {
    internal List<Component> _components = new List<Component>();
    internal bool _activeSelf = true;
    public string tag = "Untagged";

    public GameObject(string p_name) {
        name = p_name;
        AddComponent<Transform>();
        Engine._objects.Add(this);
    }

    public Transform transform => (Transform)_components[0];

    public bool activeInHierarchy => _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

    public void SetActive(bool p_value) => _activeSelf = Engine.Change(this, _activeSelf, p_value, name + (p_value ? " shown" : " hidden"));

    public T AddComponent<T>() where T : Component, new() {
        T component = new T { gameObject = this };
        _components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Includes inactive objects, and an unknown tag just matches nothing, where Unity throws.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string p_tag) => Engine._objects.Where(g => g.tag == p_tag).ToArray();
}

public class Component : Object {
    public GameObject gameObject;

    public Transform transform => gameObject.transform;
    public AudioSource audio => GetComponent<AudioSource>();
    public NetworkView networkView => GetComponent<NetworkView>();

    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() where T : class => GetComponent<T>() ?? transform._children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
}

public class MonoBehaviour : Component {
}

public class Transform : Component {
    public Vector3 position;
    internal Transform _parent;
    internal List<Transform> _children = new List<Transform>();

    public int childCount => _children.Count;

    public Transform GetChild(int p_index) => _children[p_index];

    /// <summary>
    /// p_worldPositionStays is ignored, since position here is not relative to the parent, and a
    /// null parent throws, which Unity allows.
    /// </summary>
    public void SetParent(Transform p_parent, bool p_worldPositionStays) {
        Attach(p_parent);
        Engine.Show(gameObject.name + " shown in " + p_parent.gameObject.name);
    }

    internal void Attach(Transform p_parent) {
        _parent?._children.Remove(this);
        _parent = p_parent;
        p_parent?._children.Add(this);
    }
}

public class ScriptableObject : Object {
}

// An asset is a JSON file under Resources; a name stands for a blank asset.
public static class Resources {
    public static T[] LoadAll<T>(string p_path) where T : Object {
        List<T> assets = new List<T>();
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", p_path), "*.json", SearchOption.AllDirectories)) {
            T asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = Path.GetFileNameWithoutExtension(file);
            foreach (JsonProperty property in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject()) {
                FieldInfo field = typeof(T).GetField(property.Name);
                field.SetValue(asset, Value(field.FieldType, property.Value));
            }
            assets.Add(asset);
        }
        return assets.ToArray();
    }

    static object Value(Type p_type, JsonElement p_value) {
        if (p_value.ValueKind != JsonValueKind.String) {
            return p_value.GetBoolean();
        }
        if (p_type.IsEnum) {
            return Enum.Parse(p_type, p_value.GetString());
        }
        Object asset = p_type == typeof(GameObject) ? Engine.Prefab(new GameObject(null)) : (Object)Activator.CreateInstance(p_type);
        asset.name = p_value.GetString();
        return asset;
    }
}

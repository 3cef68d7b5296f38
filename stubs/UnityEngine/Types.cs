// Stand-in for the engine: maths, time, logging, audio, animator, navigation, camera and light.
using System;
using System.Linq;

namespace UnityEngine;

public struct Vector3 {
    public float x, y, z;

    public Vector3(float p_x, float p_y, float p_z) => (x, y, z) = (p_x, p_y, p_z);

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 p_a, Vector3 p_b) => new Vector3(p_a.x + p_b.x, p_a.y + p_b.y, p_a.z + p_b.z);
    public static Vector3 operator -(Vector3 p_a, Vector3 p_b) => new Vector3(p_a.x - p_b.x, p_a.y - p_b.y, p_a.z - p_b.z);
    public static Vector3 operator *(Vector3 p_a, float p_d) => new Vector3(p_a.x * p_d, p_a.y * p_d, p_a.z * p_d);
}

public struct Quaternion {
    public static Quaternion identity => new Quaternion();
}

public record struct Color(float r, float g, float b, float a = 1) {
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);

    public override string ToString() => "(" + r + ", " + g + ", " + b + ")";
}

public static class Mathf {
    public static float Max(float p_a, float p_b) => Math.Max(p_a, p_b);
    public static int Min(int p_a, int p_b) => Math.Min(p_a, p_b);
}

public static class Random {
    static System.Random _random = new System.Random();

    public static int Range(int p_min, int p_max) => _random.Next(p_min, p_max);
}

public static class Time {
    public static float deltaTime { get; internal set; }
}

public static class Debug {
    public static void Log(object p_message) => Console.WriteLine(p_message);
}

public static class RenderSettings {
    static Color _ambientLight;

    public static Color ambientLight {
        get => _ambientLight;
        set => _ambientLight = Engine.Change("ambient light", _ambientLight, value, "ambient light " + value);
    }
}

public class AudioClip : Object {
}

public class Sprite : Object {
}

public class AudioSource : Component {
    public AudioClip clip;

    public void Play() => Engine.Show("sound " + clip.name);
}

public class Animator : Component {
    /// <summary>
    /// Does nothing here; Unity sets the animator's bool parameter.
    /// </summary>
    public void SetBool(string p_name, bool p_value) {
    }

    public void SetTrigger(string p_name) => Engine.Show(gameObject.name + " " + p_name);
}

// Walks straight to its destination at a fixed speed.
public class NavMeshAgent : Component {
    public Vector3 velocity;
    Vector3 _destination;
    bool _moving;

    public bool pathPending => false;

    public float remainingDistance => _moving ? (_destination - transform.position).magnitude : 0;

    public void SetDestination(Vector3 p_target) => (_destination, _moving) = (p_target, true);

    void Update() {
        float step = 4 * Time.deltaTime;
        velocity = new Vector3();
        if (_moving && remainingDistance <= step) {
            transform.position = _destination;
            _moving = false;
        } else if (_moving) {
            velocity = (_destination - transform.position) * (4 / remainingDistance);
            transform.position = transform.position + velocity * Time.deltaTime;
        }
    }
}

public class Camera : Component {
    /// <summary>
    /// Also finds cameras on inactive objects, which Unity skips.
    /// </summary>
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
}

public class Light : Component {
}

// Stands in for the rest of the Unity engine the scripts touch (engine components, Resources, time,
// Application, Debug, Physics, PlayerPrefs, Random): a plain stand-in, no rendering, no physics.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Renderer : Behaviour { public Material material = new Material(); }
public class Collider : Behaviour { }
// Nothing simulates wheels here: the host sets isGrounded.
public class WheelCollider : Collider { public bool isGrounded = true; }
public class Light : Behaviour { public Color color = Color.white; }
public class Projector : Behaviour { public Material material = new Material(); }

public class Material : Object
{
    public Color color = Color.white;

    public Material() { }
    public Material(Material source) { name = source.name; color = source.color; }
}

public class Texture2D : Object
{
    // No pixels here: an empty JPEG (start and end markers only).
    public byte[] EncodeToJPG() => new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
}

[AttributeUsage(AttributeTargets.Field)]
public class HideInInspector : Attribute { }

// Assets the host registered under a path (built with Host.Asset).
public static class Resources
{
    internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    public static void Register(string path, Object asset) => assets[path] = asset;
    public static Object Load(string path) => Load(path, typeof(Object));
    public static Object Load(string path, Type systemTypeInstance) =>
        assets.TryGetValue(path, out Object a) && a && systemTypeInstance.IsInstanceOfType(a) ? a : null;
    public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
    public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
    public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };
}

// Loaded at once; a coroutine that yields it resumes next frame.
public class ResourceRequest : YieldInstruction
{
    public Object asset { get; internal set; }
}

// Game time, advanced by Host.frameTime a frame.
public static class Time
{
    public static float timeScale { get; set; } = 1f;
    public static float time => (float)Host.time;
    public static float deltaTime => Host.frameTime * timeScale;
    public static float realtimeSinceStartup => (float)Host.realtime;
}

public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

public static class Application
{
    public static string loadedLevelName { get; internal set; } = "";
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    public static string bundleIdentifier => "com.example.timetrial";

    // At the end of the current frame (at once outside a frame), as Host.LoadLevel.
    public static void LoadLevel(string name)
    {
        if (Host.inFrame) Host.nextLevel = name;
        else Host.LoadLevel(name);
    }
}

public static class Random
{
    static System.Random rng = new System.Random(0);
    static int s;

    public static int seed { get => s; set { s = value; rng = new System.Random(value); } }
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min; // max excluded
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
    public static void LogException(Exception exception) => Console.WriteLine("ERROR: " + exception);
    // Nothing is drawn here.
    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
}

public struct Ray
{
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public Collider collider;
}

// There are no colliders to hit here.
public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default; return false; }
}

public struct LayerMask
{
    static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "miniMap", "carSpawnArea" };

    public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(layers, layerName);
}

// Kept in memory only.
public static class PlayerPrefs
{
    static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

    public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
    public static void SetString(string key, string value) => prefs[key] = value;
    public static void SetInt(string key, int value) => prefs[key] = value;
    public static void SetFloat(string key, float value) => prefs[key] = value;
    public static void DeleteAll() => prefs.Clear();
}

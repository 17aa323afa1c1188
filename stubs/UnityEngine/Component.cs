// Stands in for the Unity engine (components, MonoBehaviour, coroutines): a plain stand-in, no rendering, no physics.
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public Renderer renderer => go.renderer;
    public Collider collider => go.collider;
    public Light light => go.light;

    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(string type) => go.GetComponent(type);
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool on = true;

    // Turning a MonoBehaviour on runs its OnEnable (when its object is active).
    public bool enabled
    {
        get => on;
        set { if (on == value) return; on = value; if (value) Host.Wake(this); }
    }
}

// Awake, OnEnable, Start, Update, OnDestroy and messages are found by name, private ones too.
public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, queued;

    // Runs the first step at once, the rest as the frames go.
    public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine, null, false);
    public Coroutine StartCoroutine(string methodName, object value = null)
    {
        MethodInfo m = Host.Method(GetType(), methodName);
        if (m != null && Host.Call(this, m, value) is IEnumerator e) return Host.StartRoutine(this, e, methodName, false);
        Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
        return null;
    }
    public void StopCoroutine(string methodName) => Host.Stop(this, methodName, false);

    public void Invoke(string methodName, float time) => Host.StartRoutine(this, Later(methodName, time), methodName, true);
    public void CancelInvoke(string methodName) => Host.Stop(this, methodName, true);

    IEnumerator Later(string methodName, float time)
    {
        yield return new WaitForSeconds(time);
        if (!Host.Send(this, methodName, null))
            Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
    }
}

public class YieldInstruction { }

// Waits scaled game time.
public sealed class WaitForSeconds : YieldInstruction
{
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

// A running coroutine (or Invoke); yielding it waits until it is done.
public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal string name;
    internal bool invoke, done;
    internal object wait;
    internal int frame;
    internal double until;
}

// Stands in for the Unity engine's player (scene, lifecycle, frames, the host's calls): a plain
// stand-in, no rendering, no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

// The host's part: what the Unity player would do.
public static class Host
{
    public static float frameTime = 0.02f;      // game seconds per frame (unscaled)
    public static Action<string> levelLoader;   // builds the named level's scene objects

    internal static readonly List<GameObject> scene = new List<GameObject>();
    internal static readonly List<Coroutine> routines = new List<Coroutine>();
    static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    internal static int building, frameCount;
    internal static double time, realtime;
    internal static bool inFrame;
    static bool loading;
    internal static string nextLevel;

    // Empty scene (OnDestroy runs), no assets, PlayerPrefs cleared, time 0, timeScale 1, Random seed 0.
    public static void Reset()
    {
        foreach (GameObject g in scene.ToArray()) Object.Destroy(g);
        scene.Clear(); routines.Clear(); pending.Clear();
        Resources.assets.Clear();
        PlayerPrefs.DeleteAll();
        time = realtime = frameCount = 0;
        frameTime = 0.02f; Time.timeScale = 1; Random.seed = 0;
        levelLoader = null; nextLevel = null; loading = inFrame = false;
        Application.loadedLevelName = "";
    }

    // Destroys every scene object, then builds the level; Awake and OnEnable wait for the loader's end.
    public static void LoadLevel(string name)
    {
        foreach (GameObject g in scene.ToArray()) Object.Destroy(g);
        Application.loadedLevelName = name;
        loading = true;
        try { levelLoader?.Invoke(name); }
        finally { loading = false; }
        MonoBehaviour[] woken = pending.ToArray();
        pending.Clear();
        foreach (MonoBehaviour m in woken) { m.queued = false; Wake(m); }
    }

    public static void Run(float seconds)
    {
        for (int n = (int)Math.Ceiling(seconds / frameTime - 1e-4); n > 0; n--) Frame();
    }

    // One frame: Start (once) and Update, then coroutines and Invokes due, then a pending level load.
    public static void Frame()
    {
        frameCount++;
        time += frameTime * Time.timeScale;
        realtime += frameTime;
        inFrame = true;
        MonoBehaviour[] live = Behaviours();
        foreach (MonoBehaviour m in live)
            if (Live(m) && !m.started) { m.started = true; Send(m, "Start", null); }
        foreach (MonoBehaviour m in live)
            if (Live(m) && m.started) Send(m, "Update", null);
        StopInactive();
        foreach (Coroutine c in routines.ToArray())
            if (!c.done && frameCount > c.frame &&
                (c.wait is WaitForSeconds ? time >= c.until - 1e-5 : !(c.wait is Coroutine k) || k.done))
                Step(c);
        routines.RemoveAll(c => c.done);
        inFrame = false;
        if (nextLevel != null) { string n = nextLevel; nextLevel = null; LoadLevel(n); }
    }

    // Objects built here are assets: no lifecycle, not found by Find*, not destroyed by LoadLevel.
    public static T Asset<T>(Func<T> build) where T : Object
    {
        building++;
        try { return build(); }
        finally { building--; }
    }

    // OnApplicationPause(paused) to every active MonoBehaviour.
    public static void Pause(bool paused)
    {
        foreach (MonoBehaviour m in Behaviours()) if (m) Send(m, "OnApplicationPause", paused);
    }

    static MonoBehaviour[] Behaviours() =>
        scene.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<MonoBehaviour>().Where(m => m.awoken).ToArray();

    static bool Live(MonoBehaviour m) => m && m.enabled && m.go.activeInHierarchy;

    // A component that becomes active: Awake once, then OnEnable when enabled.
    internal static void Wake(Component c)
    {
        MonoBehaviour m = c as MonoBehaviour;
        if (!m || m.go.asset) return;
        if (loading) { if (!m.queued) { m.queued = true; pending.Add(m); } return; }
        if (!m.go.activeInHierarchy) return;
        if (!m.awoken) { m.awoken = true; Send(m, "Awake", null); }
        if (m && m.enabled && m.go.activeInHierarchy) Send(m, "OnEnable", null);
    }

    internal static Coroutine StartRoutine(MonoBehaviour m, IEnumerator routine, string name, bool invoke)
    {
        if (!m.go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = m, routine = routine, name = name, invoke = invoke };
        routines.Add(c);
        Step(c);
        return c;
    }

    static void Step(Coroutine c)
    {
        bool more = false;
        try { more = c.routine.MoveNext(); }
        catch (Exception e) { Debug.LogException(e); }
        if (!more) { c.done = true; return; }
        c.wait = c.routine.Current;
        c.frame = frameCount;
        if (c.wait is WaitForSeconds w) c.until = time + w.seconds;
    }

    internal static void Stop(MonoBehaviour m, string name, bool invoke)
    {
        foreach (Coroutine c in routines)
            if ((object)c.owner == m && c.invoke == invoke && c.name == name) c.done = true;
    }

    internal static void StopInactive()
    {
        foreach (Coroutine c in routines)
            if (!c.owner || !c.owner.go.activeInHierarchy) c.done = true;
    }

    // The method of that name with at most one parameter, private included, nearest the type first.
    internal static MethodInfo Method(Type type, string name)
    {
        if (methods.TryGetValue((type, name), out MethodInfo mi)) return mi;
        for (Type t = type; mi == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            mi = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length < 2);
        return methods[(type, name)] = mi;
    }

    // A method with one parameter gets the argument; an exception is logged as Unity logs it.
    internal static object Call(MonoBehaviour m, MethodInfo mi, object arg)
    {
        try { return mi.Invoke(m, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        catch (ArgumentException e) { Debug.LogException(e); }
        return null;
    }

    // A message: false when m has no such method; an IEnumerator result runs as a coroutine.
    internal static bool Send(MonoBehaviour m, string name, object arg)
    {
        MethodInfo mi = Method(m.GetType(), name);
        if (mi == null) return false;
        if (Call(m, mi, arg) is IEnumerator e) StartRoutine(m, e, null, false);
        return true;
    }
}

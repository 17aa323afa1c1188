// Stands in for the Unity engine (UnityEngine.GameObject): a plain stand-in, no rendering, no physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

// A scene object, or an asset when built inside Host.Asset. Its first component is its Transform.
public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    internal bool self = true, asset;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name)
    {
        this.name = name;
        asset = Host.building > 0;
        if (!asset) Host.scene.Add(this);
        Add(typeof(Transform));
    }

    public int layer { get; set; }
    public Transform transform => (Transform)comps[0];
    public GameObject gameObject => this;
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (transform.p == null || transform.p.gameObject.activeInHierarchy);
    public Renderer renderer => GetComponent<Renderer>();
    public Collider collider => GetComponent<Collider>();
    public Light light => GetComponent<Light>();

    // The first active scene object with that name.
    public static GameObject Find(string name) => Host.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    internal Component Add(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.go = this;
        comps.Add(c);
        return c;
    }

    // Awake and OnEnable run at once on an active scene object (deferred while a level loads).
    public T AddComponent<T>() where T : Component
    {
        Component c = Add(typeof(T));
        Host.Wake(c);
        return (T)c;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type);
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();

    // This object and every one below it, parents first.
    internal List<GameObject> Tree(List<GameObject> list = null)
    {
        list ??= new List<GameObject>();
        list.Add(this);
        foreach (Transform k in transform.kids) k.gameObject.Tree(list);
        return list;
    }

    public void SetActive(bool value) => Activate(value, false);
    public void SetActiveRecursively(bool state) => Activate(state, true);

    // Objects that become active wake (Awake once, then OnEnable); inactive ones lose their coroutines.
    void Activate(bool value, bool deep)
    {
        List<GameObject> all = Tree();
        bool[] was = all.Select(g => g.activeInHierarchy).ToArray();
        if (deep) foreach (GameObject g in all) g.self = value;
        self = value;
        for (int i = 0; i < all.Count; i++)
            if (!was[i] && all[i].activeInHierarchy)
                foreach (Component c in all[i].comps.ToArray()) Host.Wake(c);
        if (!value) Host.StopInactive();
    }

    // Calls the method on every MonoBehaviour of this object (private ones too); a method without
    // parameter is called without the value; an IEnumerator result runs as a coroutine.
    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        bool heard = false;
        foreach (MonoBehaviour m in comps.OfType<MonoBehaviour>().ToArray())
            if (m) heard |= Host.Send(m, methodName, value);
        if (!heard && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
}

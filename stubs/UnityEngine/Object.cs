// Stands in for the Unity engine (UnityEngine.Object): a plain stand-in, no rendering, no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

// Base of everything the engine owns. A destroyed object equals null and converts to false.
public class Object
{
    internal int state; // 0 alive, 1 being destroyed, 2 destroyed

    public virtual string name { get; set; } = "";

    public static implicit operator bool(Object o) => (object)o != null && o.state < 2;
    public static bool operator ==(Object a, Object b)
    {
        bool an = !a, bn = !b;
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    /// <summary>
    /// Equals here is plain reference equality, so a destroyed object does not Equals null in this
    /// stub, unlike Unity, where Equals follows the same rule as ==.
    /// </summary>
    public override bool Equals(object other) => base.Equals(other);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name + " (" + GetType().FullName + ")";

    // Immediate: OnDestroy runs on the MonoBehaviours that woke; children and components go too.
    public static void Destroy(Object obj)
    {
        if ((object)obj == null || obj.state != 0) return;
        if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
        obj.state = 1;
        if (obj is GameObject g)
        {
            foreach (Transform k in g.transform.kids.ToArray()) Destroy(k.gameObject);
            foreach (Component x in g.comps.ToArray()) if (!(x is Transform)) Destroy(x);
            g.transform.state = 2;
            g.transform.p?.kids.Remove(g.transform);
            Host.scene.Remove(g);
        }
        else if (obj is Component c)
        {
            if (c is MonoBehaviour m && m.awoken) Host.Send(m, "OnDestroy", null);
            c.go.comps.Remove(c);
        }
        obj.state = 2;
    }

    public static Object Instantiate(Object original) => Clone(original, null, Quaternion.identity);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

    // Copies the whole hierarchy of a GameObject (or of a component's GameObject) as Unity's
    // serializer does: new components, then their public fields, references inside the copy remapped.
    static Object Clone(Object original, Vector3? position, Quaternion rotation)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject src = original as GameObject ?? ((Component)original).gameObject;
        var map = new Dictionary<Object, Object>();
        GameObject copy = Copy(src, null, map);
        copy.name = src.name + "(Clone)";
        copy.transform.localPosition = position ?? src.transform.position;
        copy.transform.localRotation = position.HasValue ? rotation : src.transform.rotation;
        foreach (var pair in map)
            if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
        foreach (GameObject g in copy.Tree())
            foreach (Component c in g.comps.ToArray()) Host.Wake(c);
        return map[original];
    }

    static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map)
    {
        var g = new GameObject(s.name) { layer = s.layer, self = s.self };
        Transform t = g.transform, st = s.transform;
        map[s] = g;
        map[st] = t;
        t.localPosition = st.localPosition;
        t.localRotation = st.localRotation;
        t.localScale = st.localScale;
        if (parent != null) { t.p = parent; parent.kids.Add(t); }
        foreach (Component c in s.comps)
            if (!(c is Transform)) map[c] = g.Add(c.GetType());
        foreach (Transform k in st.kids) Copy(k.gameObject, t, map);
        return g;
    }

    static void CopyFields(Object s, Object d, Dictionary<Object, Object> map)
    {
        // Only public instance fields are copied, while Unity's serializer also copies private
        // fields marked SerializeField; in this stub such fields keep their defaults in the clone.
        foreach (FieldInfo f in s.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(d, CopyValue(f.GetValue(s), map));
        if (s is Behaviour b) ((Behaviour)d).on = b.on;
    }

    // Arrays and lists become new ones; a reference into the copied hierarchy points at its copy.
    static object CopyValue(object v, Dictionary<Object, Object> map)
    {
        if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
        if (v is Array a)
        {
            Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
            return n;
        }
        if (v is IList l && v.GetType().IsGenericType)
        {
            var n = (IList)Activator.CreateInstance(v.GetType());
            foreach (object e in l) n.Add(CopyValue(e, map));
            return n;
        }
        return v;
    }

    // Find* see the components of active scene objects only (no assets, nothing destroyed).
    public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
    public static Object[] FindObjectsOfType(Type type)
    {
        // Only components are searched, so asking for GameObject gives an empty array in this
        // stub, while Unity returns the active GameObjects.
        Component[] found = Host.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).Where(type.IsInstanceOfType).ToArray();
        Array a = Array.CreateInstance(type, found.Length);
        Array.Copy(found, a, found.Length);
        return (Object[])a;
    }
}

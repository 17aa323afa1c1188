// Stands in for the Unity engine (UnityEngine.Transform): a plain stand-in, no rendering, no physics.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

// Position and rotation along the parent chain. Scale is kept but does not enter world positions.
public sealed class Transform : Component, IEnumerable
{
    internal Transform p;
    internal readonly List<Transform> kids = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Vector3 position
    {
        get => p == null ? localPosition : p.position + p.rotation * localPosition;
        set => localPosition = p == null ? value : Quaternion.Inverse(p.rotation) * (value - p.position);
    }
    public Quaternion rotation
    {
        get => p == null ? localRotation : p.rotation * localRotation;
        set => localRotation = p == null ? value : Quaternion.Inverse(p.rotation) * value;
    }
    public Vector3 forward
    {
        get => rotation * Vector3.forward;
        set => rotation = Quaternion.LookRotation(value);
    }
    public Vector3 up => rotation * Vector3.up;
    public Transform root => p == null ? this : p.root;

    // Keeps the world position and rotation.
    public Transform parent { get => p; set => SetParent(value); }
    public void SetParent(Transform parent)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        p?.kids.Remove(this);
        p = parent;
        p?.kids.Add(this);
        position = pos;
        rotation = rot;
    }

    // A direct child by name (inactive ones too).
    public Transform FindChild(string name) => kids.FirstOrDefault(k => k.name == name);
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
}

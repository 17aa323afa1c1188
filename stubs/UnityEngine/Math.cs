// Stands in for the Unity engine's math types (Vector3, Quaternion, Color): a plain stand-in, no
// rendering, no physics. Unity's conventions: left-handed, y up, z forward, degrees.
using System;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 right => new Vector3(1, 0, 0);

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() => this = normalized;

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    // Equal when closer than 1e-5, as in Unity.
    public static bool operator ==(Vector3 a, Vector3 b) => Dot(a - b, a - b) < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    /// <summary>
    /// Equals uses the same 1e-5 tolerance as ==, unlike Unity, whose Equals(object) compares x, y
    /// and z exactly.
    /// </summary>
    public override bool Equals(object other) => other is Vector3 v && v == this;
    /// <summary>
    /// HashCode.Combine is seeded per process, so this hash can differ from run to run, unlike
    /// Unity's, which xors the three float hashes with shifts and stays the same.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);

    internal N.Vector3 Num => new N.Vector3(x, y, z);
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    public override string ToString() => string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);

    N.Quaternion Num => new N.Quaternion(x, y, z, w);
    static Quaternion Of(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    static Quaternion Axis(Vector3 axis, double degrees) => Of(N.Quaternion.CreateFromAxisAngle(axis.Num, (float)(degrees * Math.PI / 180)));

    // Turns z first, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z);
    public static Quaternion Inverse(Quaternion rotation) => Of(N.Quaternion.Inverse(rotation.Num));
    public static Quaternion operator *(Quaternion a, Quaternion b) => Of(a.Num * b.Num);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        N.Vector3 r = N.Vector3.Transform(v.Num, q.Num);
        return new Vector3(r.X, r.Y, r.Z);
    }

    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
        Vector3 a = fromDirection.normalized, b = toDirection.normalized;
        if (Vector3.Dot(a, b) < -0.999999f)
        {
            Vector3 side = Vector3.Cross(a, Vector3.right);
            if (side.magnitude < 1e-3f) side = Vector3.Cross(a, Vector3.up);
            return Axis(side.normalized, 180);
        }
        Vector3 axis = Vector3.Cross(a, b);
        if (axis.magnitude < 1e-7f) return identity;
        return Axis(axis.normalized, Math.Acos(Math.Min(Vector3.Dot(a, b), 1f)) * 180 / Math.PI);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
    // Forward along up (no sideways direction): the shortest turn from z to forward.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized;
        // A zero forward gives identity here with nothing logged, unlike Unity, which also logs
        // that the look rotation viewing vector is zero.
        if (f == Vector3.zero) return identity;
        if (r == Vector3.zero) return FromToRotation(Vector3.forward, f);
        Vector3 u = Vector3.Cross(f, r);
        var m = new N.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1);
        return Of(N.Quaternion.Normalize(N.Quaternion.CreateFromRotationMatrix(m)));
    }

    // Degrees in [0, 360) such that Euler(eulerAngles) gives this rotation back (x within ±90).
    public Vector3 eulerAngles
    {
        get
        {
            double qx = x, qy = y, qz = z, qw = w;
            double r10 = 2 * (qx * qy + qw * qz), r11 = 1 - 2 * (qx * qx + qz * qz), cx = Math.Sqrt(r10 * r10 + r11 * r11);
            double ex = Math.Atan2(-2 * (qy * qz - qw * qx), cx), ey, ez = 0;
            if (cx > 1e-4)
            {
                ey = Math.Atan2(2 * (qx * qz + qw * qy), 1 - 2 * (qx * qx + qy * qy));
                ez = Math.Atan2(r10, r11);
            }
            else ey = Math.Atan2(-2 * (qx * qz - qw * qy), 1 - 2 * (qy * qy + qz * qz)); // straight up or down
            return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
        }
    }

    static float Degrees(double radians)
    {
        float d = (float)(radians * 180 / Math.PI % 360);
        if (d < 0) d += 360;
        return d >= 360 ? 0 : d;
    }
}

// Exactly four floats, as in Unity, so a local can be filled field by field.
public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color red => new Color(1, 0, 0);
    public static Color green => new Color(0, 1, 0);
    public static Color white => new Color(1, 1, 1);
}

public struct Color32
{
    public byte r, g, b, a;

    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

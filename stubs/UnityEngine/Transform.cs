// Stand-in for the Unity engine (a host program, not rebuilt): transforms, vectors and rotations;
// a parent moves its children by translation only.
using System;

namespace UnityEngine;

public class Transform : Component {
    public Transform parent { get; private set; }

    public Vector3 localPosition { get; set; }

    public Vector3 position {
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public Quaternion rotation { get; set; } = Quaternion.identity;

    public Vector3 localScale { get; set; } = Vector3.one;

    /// <summary>
    /// Unity also keeps world rotation and scale when worldPositionStays is true; this stub keeps
    /// only the position.
    /// </summary>
    public void SetParent(Transform newParent, bool worldPositionStays) {
        Vector3 world = position;
        parent = newParent;
        if (worldPositionStays) {
            position = world;
        }
    }

    public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation) {
        position = newPosition;
        rotation = newRotation;
    }

    /// <summary>
    /// Unity also undoes rotation and scale here. This stub only subtracts the world position, so
    /// (3, 0, 0) seen from a transform at (1, 0, 0) gives (2, 0, 0).
    /// </summary>
    public Vector3 InverseTransformPoint(Vector3 point) => point - position;
}

public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);

    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;

    /// <summary>
    /// Approximate, as in Unity: vectors closer than 1e-5 are equal.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

    public override bool Equals(object other) => other is Vector3 vector && x == vector.x && y == vector.y && z == vector.z;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

public struct Quaternion {
    public float x;
    public float y;
    public float z;
    public float w;

    public static Quaternion identity => new() { w = 1 };
}

// Stand-in for the Unity engine (a host program, not rebuilt): colliders as axis-aligned boxes
// and rigidbodies, without simulation.
using System;

namespace UnityEngine;

public struct Bounds {
    public Vector3 center;
    public Vector3 size;

    public Bounds(Vector3 center, Vector3 size) {
        this.center = center;
        this.size = size;
    }

    public Vector3 min => center - size * 0.5f;
    public Vector3 max => center + size * 0.5f;

    public bool Intersects(Bounds other) {
        return min.x <= other.max.x && max.x >= other.min.x
            && min.y <= other.max.y && max.y >= other.min.y
            && min.z <= other.max.z && max.z >= other.min.z;
    }
}

public class Collider : Component {
    public bool enabled { get; set; } = true;

    public bool isTrigger { get; set; }

    public virtual Bounds bounds => new(transform.position, Vector3.zero);

    /// <summary>
    /// The nearest point of the bounds; a point inside returns itself.
    /// </summary>
    public Vector3 ClosestPoint(Vector3 position) => Vector3.Min(Vector3.Max(position, bounds.min), bounds.max);
}

public class BoxCollider : Collider {
    public Vector3 center { get; set; }

    public Vector3 size { get; set; } = Vector3.one;

    /// <summary>
    /// Unlike Unity, this box ignores rotation and parent scale; its size is scaled only by the
    /// local scale.
    /// </summary>
    public override Bounds bounds => new(transform.position + center, Vector3.Scale(size, transform.localScale));
}

[Flags]
public enum RigidbodyConstraints {
    None = 0,
    FreezePositionX = 2,
    FreezePositionY = 4,
    FreezePositionZ = 8,
    FreezeRotationX = 16,
    FreezeRotationY = 32,
    FreezeRotationZ = 64,
    FreezePosition = 14,
    FreezeRotation = 112,
    FreezeAll = 126,
}

public class Rigidbody : Component {
    public bool isKinematic { get; set; }

    public bool useGravity { get; set; } = true;

    public RigidbodyConstraints constraints { get; set; }

    public Vector3 position {
        get => transform.position;
        set => transform.position = value;
    }
}

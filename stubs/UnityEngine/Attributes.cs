// Stand-in for the Unity engine's attributes (a host program, not rebuilt); they only mark code.
using System;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute {
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) {
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class DisallowMultipleComponent : Attribute {
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
}

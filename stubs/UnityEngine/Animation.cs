// Stand-in for the Unity engine's animator (a host program, not rebuilt): one layer-0 state and
// the bool parameters, reset whenever a controller is assigned or rebound.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class RuntimeAnimatorController : Object {
    internal readonly string[] layers;

    public RuntimeAnimatorController(params string[] layers) {
        this.layers = layers;
    }
}

public struct AnimatorStateInfo {
    public int fullPathHash;
    public float normalizedTime;
}

public class Animator : Behaviour {
    private readonly Dictionary<int, bool> bools = new();
    private RuntimeAnimatorController controller;
    private AnimatorStateInfo state;

    public RuntimeAnimatorController runtimeAnimatorController {
        get => controller;
        set {
            controller = value;
            Rebind();
        }
    }

    /// <summary>
    /// string.GetHashCode can differ from one run to the next, unlike Unity's StringToHash, which
    /// gives the same number every time.
    /// </summary>
    public static int StringToHash(string name) => name.GetHashCode();

    public int GetLayerIndex(string layerName) => controller == null ? -1 : Array.IndexOf(controller.layers, layerName);

    /// <summary>
    /// The layer is ignored and the one stored state is returned, unlike Unity, which keeps a state
    /// for each layer.
    /// </summary>
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

    public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;

    public void SetBool(int id, bool value) {
        bools[id] = value;
    }

    public void Rebind() {
        bools.Clear();
        state = default;
    }

    public void Play(int stateNameHash, int layer, float normalizedTime) {
        if (layer == 0) {
            state = new AnimatorStateInfo { fullPathHash = stateNameHash, normalizedTime = normalizedTime };
        }
    }

    public void Update(float deltaTime) {
    }
}

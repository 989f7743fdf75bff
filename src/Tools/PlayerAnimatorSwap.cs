/*
 * Holds two optional animator controllers in a serializable class that has no behavior of its own.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace EvmeRen.Tools;

[Serializable]
public class PlayerAnimatorSwap
{
    public RuntimeAnimatorController? localAnimator;
    public RuntimeAnimatorController? remoteAnimator;
}

/*
 * Holds a Changed flag and two nullable colliders, carried from the LateUpdate prefix to its
 * postfix.
 */
using UnityEngine;

namespace EvmeRen.Tools;

internal struct ShipBoundsSwap {
  internal bool Changed;
  internal Collider? ShipBounds;
  internal Collider? InnerBounds;
}

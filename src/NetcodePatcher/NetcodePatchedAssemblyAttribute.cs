/*
 * Defines an empty internal attribute that may be applied only to modules.
 */
using System;

namespace EvmeRen.NetcodePatcher;

[AttributeUsage(AttributeTargets.Module)]
internal class NetcodePatchedAssemblyAttribute : Attribute {
}

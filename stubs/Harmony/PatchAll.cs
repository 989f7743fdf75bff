// Stand-in for HarmonyX's Harmony.PatchAll(Type), which Lib.Harmony lacks: each [HarmonyPatch] on
// a method of the type is one target (a class-level one gives the target type), patched with
// Lib.Harmony's own Harmony.Patch as the method's [HarmonyPrefix] or [HarmonyPostfix] says.
using System;
using System.Linq;
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyPatchAllExtensions {
    public static void PatchAll(this Harmony harmony, Type type) {
        Type classTarget = type.GetCustomAttributes<HarmonyPatch>().FirstOrDefault()?.info.declaringType;
        foreach (MethodInfo method in AccessTools.GetDeclaredMethods(type)) {
            HarmonyMethod prefix = method.IsDefined(typeof(HarmonyPrefix)) ? new HarmonyMethod(method) : null;
            HarmonyMethod postfix = method.IsDefined(typeof(HarmonyPostfix)) ? new HarmonyMethod(method) : null;
            foreach (HarmonyPatch target in method.GetCustomAttributes<HarmonyPatch>()) {
                MethodInfo original = AccessTools.Method(target.info.declaringType ?? classTarget, target.info.methodName, target.info.argumentTypes);
                harmony.Patch(original, prefix, postfix);
            }
        }
    }
}

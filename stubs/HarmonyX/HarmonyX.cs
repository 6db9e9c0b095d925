// Stands in for HarmonyX's Harmony.PatchAll(Type), which Lib.Harmony lacks. Lib.Harmony applies
// the patches for real.
using System;

namespace HarmonyLib;

public static class HarmonyX
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}

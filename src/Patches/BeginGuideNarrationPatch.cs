/*
 * Forwards each completed BeginGuideItemController.Show call to the configured narration module;
 * it does nothing before Configure runs or after Reset clears the module.
 */
using HarmonyLib;
using SultansGameAccessibility.Modules;

namespace SultansGameAccessibility.Patches;

[HarmonyPatch(typeof(BeginGuideItemController), nameof(BeginGuideItemController.Show))]
internal static class BeginGuideNarrationPatch
{
    private static BeginGuideNarrationModule? _module;

    internal static void Configure(BeginGuideNarrationModule module) => _module = module;
    internal static void Reset() => _module = null;

    [HarmonyPostfix]
    private static void Postfix(BeginGuideItemController __instance) => _module?.HandleShown(__instance);
}
